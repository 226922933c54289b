/*
 * Gives typed access to per-user settings through one shared, synchronized instance. Each property
 * reads and writes the base class's store under a key equal to its own name. Each pair of
 * attributes marks a setting as user scoped and gives its default as a string. The base class
 * converts that string to the property's type when no value has been stored. Changes stay in
 * memory until Save is called on the instance.
 */
namespace ELREVEX.Infrastructure.Properties {
    
    /// <summary>
    /// Per-user settings kept between runs: the main sensor slots, the location format, terminal and
    /// sync defaults, and one "_IsShushed" flag for each shushable <see cref="ELREVEX.Infrastructure.Dialogs.Question"/>.
    /// </summary>
    public sealed class UserSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so its settings can be read and written from several
        /// threads. The cast is needed because Synchronized returns the base type.
        /// </summary>
        private static UserSettings defaultInstance = ((UserSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new UserSettings())));
        
        /// <summary>
        /// Every caller shares this one instance, so a value set in one place is seen everywhere in
        /// the process.
        /// </summary>
        public static UserSettings Default => defaultInstance;

        /// <summary>
        /// The indexer key must equal the property name, because the base class registers each
        /// setting under its property's name. Renaming one without the other makes the lookup fail
        /// at run time.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int MainAltimeterSlotId {
            // This unboxes the stored object, so the store must hold an int here. The default
            // string "-1" is parsed to the int -1.
            get => ((int)(this["MainAltimeterSlotId"]));
            set => this["MainAltimeterSlotId"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int MainDepthSensorSlotId {
            get => ((int)(this["MainDepthSensorSlotId"]));
            set => this["MainDepthSensorSlotId"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UTM")]
        public string LocationFormat {
            // The default is the string UTM. Nothing here checks the value against a set of
            // allowed formats.
            get => ((string)(this["LocationFormat"]));
            set => this["LocationFormat"] = value;
        }

        /// <summary>
        /// This starts as True, so a new user sees the warning until the setting is set to False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowShiftDragWarning {
            get => ((bool)(this["ShowShiftDragWarning"]));
            set => this["ShowShiftDragWarning"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartWithMainAndTerminal {
            get => ((bool)(this["StartWithMainAndTerminal"]));
            set => this["StartWithMainAndTerminal"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SyncDefaultToTopsideTiming {
            get => ((bool)(this["SyncDefaultToTopsideTiming"]));
            set => this["SyncDefaultToTopsideTiming"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TerminalDefaultIsWriteProtected {
            get => ((bool)(this["TerminalDefaultIsWriteProtected"]));
            set => this["TerminalDefaultIsWriteProtected"] = value;
        }

        /// <summary>
        /// The default "00:00:05" is parsed to a TimeSpan of five seconds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:05")]
        public global::System.TimeSpan SampleWithoutGpsWarningDelay {
            get => ((global::System.TimeSpan)(this["SampleWithoutGpsWarningDelay"]));
            set => this["SampleWithoutGpsWarningDelay"] = value;
        }

        /// <summary>
        /// Each _IsShushed flag starts as False, so its question is shown until the flag is set to
        /// True.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExportLogNoSurveyLines_IsShushed {
            get => ((bool)(this["ExportLogNoSurveyLines_IsShushed"]));
            set => this["ExportLogNoSurveyLines_IsShushed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExportLogNoTargets_IsShushed {
            get => ((bool)(this["ExportLogNoTargets_IsShushed"]));
            set => this["ExportLogNoTargets_IsShushed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MoveMarker_IsShushed {
            get => ((bool)(this["MoveMarker_IsShushed"]));
            set => this["MoveMarker_IsShushed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MoveGeoMarker_IsShushed {
            get => ((bool)(this["MoveGeoMarker_IsShushed"]));
            set => this["MoveGeoMarker_IsShushed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BackupSurveys_IsShushed {
            get => ((bool)(this["BackupSurveys_IsShushed"]));
            set => this["BackupSurveys_IsShushed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ApplyBaseStationData_IsShushed {
            get => ((bool)(this["ApplyBaseStationData_IsShushed"]));
            set => this["ApplyBaseStationData_IsShushed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SendControlC_IsShushed {
            get => ((bool)(this["SendControlC_IsShushed"]));
            set => this["SendControlC_IsShushed"] = value;
        }
    }
}
