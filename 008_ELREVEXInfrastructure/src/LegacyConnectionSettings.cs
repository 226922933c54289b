/*
 * Persists two boolean flags as strings in the settings store and publishes a change event
 * whenever either is set.
 */
using System.Runtime.CompilerServices;

namespace ELREVEX.Infrastructure
{
    public class LegacyConnectionSettings:ConnectionSettingsBase
    {
        public static bool ConvertedToLocalDB
        {

            // A missing or unparseable value reads as false; a saved "True" parses back because
            // bool.TryParse ignores case.
            get => bool.TryParse(Utils.SafeGetAppSetting(nameof(ConvertedToLocalDB), "false"), out bool converted) && converted;
            set
            {
                Utils.SaveAppSetting(nameof(ConvertedToLocalDB), value.ToString());
                PublishSettingChanged(nameof(ConvertedToLocalDB));
            }
        }
        public static bool ConvertedTo2019Instance
        {
            get => bool.TryParse(Utils.SafeGetAppSetting(nameof(ConvertedTo2019Instance), "false"), out bool converted) && converted;
            set
            {
                Utils.SaveAppSetting(nameof(ConvertedTo2019Instance), value.ToString());
                PublishSettingChanged(nameof(ConvertedTo2019Instance));
            }
        }
    }
}
