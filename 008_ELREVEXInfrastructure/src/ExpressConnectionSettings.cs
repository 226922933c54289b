/*
 * Builds a connection string from a stored server name and instance name, whose setting keys carry
 * the "Express" prefix while the published change name does not.
 */
using System.IO;
using System.Runtime.CompilerServices;
using ELREVEX.Infrastructure.Properties;

namespace ELREVEX.Infrastructure
{
    public class ExpressConnectionSettings:ConnectionSettingsBase
    {
        private const string _prefix = "Express";
        public static string ServerName
        {
            get => Utils.SafeGetAppSetting(_prefix + nameof(ServerName), @".\");
            set
            {
                Utils.SaveAppSetting(_prefix + nameof(ServerName), value);
                PublishSettingChanged(nameof(ServerName));
            }
        }

        public static string InstanceName
        {
            get => Utils.SafeGetAppSetting(_prefix + nameof(InstanceName), "SQLEXPRESS");
            set
            {
                Utils.SaveAppSetting(_prefix + nameof(InstanceName), value);
                PublishSettingChanged(nameof(InstanceName));
            }
        }

        /// <summary>
        /// Path.Join adds a separator only when neither part supplies one, so the defaults ".\" and
        /// "SQLEXPRESS" give ".\SQLEXPRESS".
        /// </summary>
        public static string ServerInstance => Path.Join(ServerName, InstanceName);

        /// <summary>
        /// DefaultConnectionArgs is read fresh and appended after the data source on each call.
        /// </summary>
        public static string ConnectionString =>
            $"data source={ServerInstance}; {DefaultConnectionArgs}";
    }
}
