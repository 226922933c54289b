/*
 * Exposes the LocalDB executable location, the server and instance names and the BOB database name
 * as static settings stored through Utils. It also builds the executable path, the server instance
 * and the master connection string from them. Each setter saves the value under the same key its
 * getter reads, then calls PublishSettingChanged with the property's name.
 */
using System.IO;

namespace ELREVEX.Infrastructure {
    public class ConnectionSettings : ConnectionSettingsBase {
        public static string LocalDbExeName {
            get => Utils.SafeGetAppSetting("LocalDbExeName", "SqlLocalDb.exe");
            set {
                Utils.SaveAppSetting("LocalDbExeName", value);
                PublishSettingChanged(nameof(LocalDbExeName));
            }
        }

        public static string LocalDbExeDir {
            get => Utils.SafeGetAppSetting("LocalDbExeDir", @"C:\Program Files\Microsoft SQL Server\160\Tools\Binn");
            set {
                Utils.SaveAppSetting("LocalDbExeDir", value);
                PublishSettingChanged(nameof(LocalDbExeDir));
            }
        }

        /// <summary>
        /// Path.Join adds a separator only when neither part supplies one, so the defaults give the
        /// Binn folder followed by SqlLocalDb.exe.
        /// </summary>
        public static string LocalDbExePath => Path.Join(LocalDbExeDir, LocalDbExeName);

        public static string ServerName {
            get => Utils.SafeGetAppSetting("ServerName", @"(localDB)\");
            set {
                Utils.SaveAppSetting("ServerName", value);
                PublishSettingChanged(nameof(ServerName));
            }
        }

        public static string InstanceName {
            get => Utils.SafeGetAppSetting("InstanceName", @"MMLocalDB2022");
            set {
                Utils.SaveAppSetting("InstanceName", value);
                PublishSettingChanged(nameof(InstanceName));
            }
        }

        /// <summary>
        /// The default server name already ends in a backslash, so Path.Join adds none and the
        /// defaults give (localDB)\MMLocalDB2022.
        /// </summary>
        public static string ServerInstance => Path.Join(ServerName, InstanceName);

        /// <summary>
        /// DefaultConnectionArgs comes from ConnectionSettingsBase and follows the data source
        /// clause after a semicolon.
        /// </summary>
        public static string MasterConnectionString => @"data source=" + ServerInstance + "; " + DefaultConnectionArgs;

        public static string BOBDatabaseName {
            get => Utils.SafeGetAppSetting("BOBDatabaseName", "BOB_DB");
            set {
                Utils.SaveAppSetting("BOBDatabaseName", value);
                PublishSettingChanged(nameof(BOBDatabaseName));
            }
        }
    }
}
