/*
 * Checks a licence key through QlmLicense and keeps the last keys and evaluation data it checked.
 * The startup overloads read the stored keys and stop early when both are empty; otherwise they
 * pass the keys to ValidateLicense. ValidateLicense fills in a missing computer ID from the
 * hardware. The final overload then validates the key and reads the status flags. The
 * activationKey and computerKey fields are overwritten by each validation and cleared by the
 * delete methods.
 */
namespace QLM
{
    using QlmLicenseLib;
    using System;

    /// <summary>
    /// Validates the stored or given keys against the licence server through QlmLicense.
    /// A licence counts as valid only when the server's status says the key is neither invalid,
    /// expired nor deactivated.
    /// </summary>
    public class LicenseValidator : ILicenseValidator
    {
        /// <summary>
        /// There is one QlmLicense per validator. The settings constructor loads its settings
        /// before any validation can run.
        /// </summary>
        private readonly QlmLicense license = new QlmLicense();
        private string activationKey;
        private string computerKey;

        public LicenseValidator()
        {
        }

        public LicenseValidator(string settingsFile)
        {
            license.LoadSettings(settingsFile);
        }

        public string ActivationKey => activationKey;
        public string ComputerKey => computerKey;
        public bool IsEvaluation { get; private set; }
        public int EvaluationRemainingDays { get; private set; }
        public bool WrongProductVersion { get; set; }
        public string CustomData1 { get; set; }
        public string CustomData2 { get; set; }
        public string CustomData3 { get; set; }
        public QlmLicense QlmLicenseObject => license;

        public bool ValidateLicenseAtStartup(string computerID, ref bool needsActivation, ref string returnMsg)
        {
            // The default binding is the first network adapter's MAC address. That binding is only
            // used when computerID is null or empty.
            return ValidateLicenseAtStartup(computerID, ELicenseBinding.tUseFirstNICMAC, ref needsActivation, ref returnMsg);
        }

        public bool ValidateLicenseAtStartup(ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            // Passing an empty ID makes ValidateLicense derive the ID from the hardware according
            // to licenseBinding.
            return ValidateLicenseAtStartup(string.Empty, licenseBinding, ref needsActivation, ref returnMsg);
        }

        public bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            string storedActivationKey = null, storedComputerKey = null;
            license.ReadKeys(ref storedActivationKey, ref storedComputerKey);

            // This branch is taken only when both stored keys are missing; a single stored key
            // still goes on to validation.
            if (string.IsNullOrEmpty(storedActivationKey) && string.IsNullOrEmpty(storedComputerKey))
            {
                needsActivation = true;
                returnMsg = "No licence key is stored. Activate " + license.ProductName + " first.";
                return false;
            }

            // computerID is this method's own copy, so an ID derived further down is not passed
            // back to this method's caller.
            return ValidateLicense(storedActivationKey, storedComputerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);
        }

        public bool ValidateLicense(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            if (string.IsNullOrEmpty(computerID))
            {
                var hw = new QlmHardware();
                // The binding that includes VMs uses the SMBIOS UUID, and every other binding uses
                // the first MAC address. Because computerID is passed by ref, the caller receives
                // the derived value.
                computerID = licenseBinding == ELicenseBinding.tUseFirstHDSerialAndVM ? hw.GetSMBiosUUID() : hw.GetFirstMACAddress(true);
            }

            return ValidateLicense(activationKey, computerKey, computerID, ref needsActivation, ref returnMsg);
        }

        public bool ValidateLicense(string activationKey, string computerKey, string computerID, ref bool needsActivation, ref string returnMsg)
        {
            // The keys are stored before validating, so ActivationKey and ComputerKey report the
            // keys of the last attempt even when it fails.
            this.activationKey = activationKey;
            this.computerKey = computerKey;

            // The computer key, once issued, is what binds the licence to this machine.
            var key = string.IsNullOrEmpty(computerKey) ? activationKey : computerKey;
            // The server's message is passed back unchanged, whether the key turns out valid or
            // not.
            returnMsg = license.ValidateLicenseEx(key, computerID);

            var status = license.GetStatus();
            IsEvaluation = false;
            // IsEvaluation is reset to false on every call, and the remaining days come straight
            // from the licence's DaysLeft.
            EvaluationRemainingDays = license.DaysLeft;

            // The key is valid only if none of the three failure flags is set. For example, a
            // status with only tKeyExpired set gives a nonzero mask, so valid is false. Any other
            // flags do not affect the result.
            var valid = (status & (ELicenseStatus.tKeyInvalid | ELicenseStatus.tKeyExpired | ELicenseStatus.tKeyDeactivated)) == 0;
            // Only a key that was never activated on this machine needs activation.
            needsActivation = !valid && string.IsNullOrEmpty(computerKey);

            return valid;
        }

        public void DeleteAllKeys()
        {
            license.DeleteAllKeys();
            activationKey = null;
            computerKey = null;
        }

        public void DeleteKeys()
        {
            license.DeleteKeys();
            // The activation key is kept, so the next validation falls back to it and can report
            // that activation is needed.
            computerKey = null;
        }

        public bool WriteProductPropertiesFile(out string errorMessage)
        {
            // Product properties come signed from the licence server.
            errorMessage = QlmLicense.RefusedMessage;
            return false;
        }

        public IQlmProductProperties ReadProductPropertiesFile(out string errorMessage)
        {
            errorMessage = QlmLicense.RefusedMessage;
            return null;
        }

        public void PublishAnalyticsToServer(string computerID, string customData1, string customData2, string customData3)
        {
            CustomData1 = customData1;
            CustomData2 = customData2;
            CustomData3 = customData3;
        }

        public void UnpublishAnalyticsFromServer()
        {
            CustomData1 = CustomData2 = CustomData3 = null;
        }
    }
}
