// Stand-in for QlmLicenseLib.QlmLicense (Quick License Manager client, not served here).
// It reads the product settings file, keeps keys in memory and never reaches a licence server:
// every validation, activation and release is refused, so no licence ever becomes valid.
using System.Xml.Linq;

namespace QlmLicenseLib
{
    public class QlmLicense
    {
        public const string RefusedMessage = "The licence server refused the request: no licence server is available.";

        private string _activationKey;
        private string _computerKey;

        public string ProductName { get; set; } = "";
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string DefaultWebServiceUrl { get; set; } = "";

        public int DaysLeft { get; private set; }
        public DateTime ExpiryDate { get; private set; } = DateTime.MinValue;
        public int MaxDaysOffline { get; private set; }
        public bool MaxDaysOfflineTimerEnabled { get; private set; }

        /// <summary>Reads ProductName, MajorVersion, MinorVersion and WebServiceUrl from a settings file, when it exists.</summary>
        public void LoadSettings(string settingsFile)
        {
            if (string.IsNullOrEmpty(settingsFile) || !File.Exists(settingsFile))
                return;

            var root = XDocument.Load(settingsFile).Root;
            string Read(string name) => root?.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

            ProductName = Read("ProductName") ?? ProductName;
            if (int.TryParse(Read("MajorVersion"), out var major)) MajorVersion = major;
            if (int.TryParse(Read("MinorVersion"), out var minor)) MinorVersion = minor;
            DefaultWebServiceUrl = Read("WebServiceUrl") ?? DefaultWebServiceUrl;
        }

        public void StoreKeys(string activationKey, string computerKey)
        {
            _activationKey = activationKey;
            _computerKey = computerKey;
        }

        public void ReadKeys(ref string activationKey, ref string computerKey)
        {
            activationKey = _activationKey;
            computerKey = _computerKey;
        }

        public void DeleteKeys()
        {
            _computerKey = null;
        }

        public void DeleteAllKeys()
        {
            _activationKey = null;
            _computerKey = null;
        }

        /// <summary>Always refused: the status stays tKeyInvalid.</summary>
        public string ValidateLicenseEx(string activationKey, string computerID)
        {
            return RefusedMessage;
        }

        public ELicenseStatus GetStatus()
        {
            return ELicenseStatus.tKeyInvalid;
        }

        public void ActivateLicense(string webServiceUrl, string activationKey, string computerID, string computerName,
            string qlmVersion, string userData1, out string response)
        {
            response = RefusedMessage;
        }

        public void ReleaseLicense(string webServiceUrl, string activationKey, string computerID, out string response)
        {
            response = RefusedMessage;
        }

        /// <summary>A refused server answer parses to no licence.</summary>
        public bool ParseResults(string licenseDetails, out ILicenseInfo licenseInfo, out string message)
        {
            licenseInfo = new LicenseInfo();
            message = string.IsNullOrEmpty(licenseDetails) ? RefusedMessage : licenseDetails;
            return false;
        }
    }
}
