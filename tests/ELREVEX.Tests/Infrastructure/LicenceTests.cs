/*
 * Checks that the licence validator refuses the keys given, both through ValidateLicense and
 * through ValidateLicenseAtStartup. Each call reports its result by return value and through the
 * ref parameters it fills.
 */
using QlmLicenseLib;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// The licence check stays in force: QLM.LicenseValidator, over the licence server
    /// stand-in, refuses every key. (Licence.Validate itself loads WPF: its catch shows a MessageBox.)
    /// </summary>
    public class LicenceTests
    {
        [Theory]
        [InlineData("ABCD-EFGH-IJKL", "")]
        [InlineData("ABCD-EFGH-IJKL", "COMPUTER-KEY-1234")]
        public void TheValidatorRefusesAnyKey(string activationKey, string computerKey)
        {
            var validator = new QLM.LicenseValidator();
            var needsActivation = false;
            var message = "";
            var computerId = "";

            // With an empty computer key the validator asks for activation, and with one it does
            // not, yet it refuses in both cases. Either way it must fill message.
            Assert.False(validator.ValidateLicense(activationKey, computerKey, ref computerId, ELicenseBinding.tUseFirstNICMAC, ref needsActivation, ref message));
            Assert.Equal(computerKey == "", needsActivation);
            Assert.False(string.IsNullOrEmpty(message));
        }

        [Fact]
        public void StoredKeysAreStillValidatedAtStartup()
        {
            var validator = new QLM.LicenseValidator();
            // StoreKeys sets the keys that ValidateLicenseAtStartup reads, so the stored
            // activation key is reported back even though validation fails.
            validator.QlmLicenseObject.StoreKeys("ABCD-EFGH-IJKL", "COMPUTER-KEY-1234");
            var needsActivation = true;
            var message = "";

            Assert.False(validator.ValidateLicenseAtStartup(ELicenseBinding.tUseFirstNICMAC, ref needsActivation, ref message));
            Assert.Equal("ABCD-EFGH-IJKL", validator.ActivationKey);
        }
    }
}
