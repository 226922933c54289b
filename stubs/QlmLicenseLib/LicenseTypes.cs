// Stand-in for the QlmLicenseLib enums and licence-info types (Quick License Manager client, not served here).
namespace QlmLicenseLib
{
    [Flags]
    public enum ELicenseStatus
    {
        tKeyInvalid = 1,
        tKeyExpired = 2,
        tKeyDeactivated = 4,
        tPermanent = 8,
    }

    /// <summary>What the computer ID of a licence is bound to.</summary>
    public enum ELicenseBinding
    {
        tUseFirstNICMAC,
        tUseFirstHDSerialAndVM,
    }

    public interface ILicenseInfo
    {
        string ComputerKey { get; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public string ComputerKey { get; set; } = "";
    }

    /// <summary>Product properties signed by the licence server; none are ever received.</summary>
    public interface IQlmProductProperties
    {
    }
}
