/*
 * Per-user line splitter settings, held in one shared synchronized instance. Each property reads
 * and writes the base indexer under a key equal to its own name. When nothing is stored yet, its
 * DefaultSettingValue text is converted to the property's type.
 */
namespace ELREVEX.Views.Properties {
    
    
    /// <summary>
    /// The line splitter's last used settings, read and written by name by LineSplitterViewModel;
    /// each default is the SplitSurveyLineArgs field's own.
    /// </summary>
    internal sealed partial class SurveyLineSplitterSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, so reads and writes from different threads
        /// go through it.
        /// </summary>
        private static SurveyLineSplitterSettings defaultInstance = ((SurveyLineSplitterSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new SurveyLineSplitterSettings())));
        
        /// <summary>
        /// Every caller gets this same instance, so a value set through it is seen by all other
        /// readers.
        /// </summary>
        public static SurveyLineSplitterSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("L")]
        public string LinePrefix {
            // The key string must stay equal to the property name, because the indexer finds each
            // setting by that name.
            get => ((string)(this["LinePrefix"]));
            set => this["LinePrefix"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int FirstLineNumber {
            // The indexer returns object, and the cast unboxes the stored int; the default text
            // "1" is parsed to 1.
            get => ((int)(this["FirstLineNumber"]));
            set => this["FirstLineNumber"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int WindowSize {
            get => ((int)(this["WindowSize"]));
            set => this["WindowSize"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("75")]
        public double MinLineLength {
            // The double settings also take their defaults as text, 75 here, parsed into a double.
            get => ((double)(this["MinLineLength"]));
            set => this["MinLineLength"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double TurnMargin {
            get => ((double)(this["TurnMargin"]));
            set => this["TurnMargin"] = value;
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public double HeadingTolerance {
            get => ((double)(this["HeadingTolerance"]));
            set => this["HeadingTolerance"] = value;
        }
    }
}
