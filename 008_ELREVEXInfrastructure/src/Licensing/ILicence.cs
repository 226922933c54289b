/*
 * Declares licence operations: checks for feature permission, validation and activation that
 * report messages through ref strings, release, and licence information text.
 */
namespace ELREVEX.Infrastructure.Licensing
{
    public interface ILicence
    {
        bool HasPermission(LicenceFeature feature);
        bool Validate(ref string msg);
        string Release();
        void Activate(string activationKey, string computerKey, ref string licenseMessage);
        string Information();
    }
}
