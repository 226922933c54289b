/*
 * Declares a contract for validating, storing and deleting a license through QlmLicenseLib types.
 * It exposes the activation and computer keys, evaluation status and three custom data strings.
 * Validation methods return a bool and report back through ref parameters whether activation is
 * still needed, along with a message.
 */
namespace QLM
{
    using QlmLicenseLib;
    using System.Net.NetworkInformation;

    public interface ILicenseValidator
    {
        string ActivationKey { get; }
        string ComputerKey { get; }
        bool IsEvaluation { get; }
        int EvaluationRemainingDays { get; }
        bool WrongProductVersion { get; set; }
        string CustomData1 { get; set; }
        string CustomData2 { get; set; }
        string CustomData3 { get; set; }
        QlmLicense QlmLicenseObject { get; }
        /// <summary>
        /// The three startup overloads differ only in whether a computer ID, an ELicenseBinding, or
        /// both are supplied.
        /// </summary>
        bool ValidateLicenseAtStartup(string computerID, ref bool needsActivation, ref string returnMsg);
        bool ValidateLicenseAtStartup(ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg);
        bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg);
        /// <summary>
        /// Only this overload takes computerID by ref, so an implementation can hand back a changed
        /// ID.
        /// </summary>
        bool ValidateLicense(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg);
        bool ValidateLicense(string activationKey, string computerKey, string computerID, ref bool needsActivation, ref string returnMsg);
        void DeleteAllKeys();

        void DeleteKeys();

        bool WriteProductPropertiesFile(out string errorMessage);

        IQlmProductProperties ReadProductPropertiesFile(out string errorMessage);
        void PublishAnalyticsToServer(string computerID, string customData1, string customData2, string customData3);
        void UnpublishAnalyticsFromServer();
    }
}
