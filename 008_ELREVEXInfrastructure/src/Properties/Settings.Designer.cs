namespace ELREVEX.Infrastructure.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.11.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int Preferences_MapRotationSmoothing {
            get {
                return ((int)(this["Preferences_MapRotationSmoothing"]));
            }
            set {
                this["Preferences_MapRotationSmoothing"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int Preferences_BoatBearingSmoothing {
            get {
                return ((int)(this["Preferences_BoatBearingSmoothing"]));
            }
            set {
                this["Preferences_BoatBearingSmoothing"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Preferences_AttitudeIndicatorSmoothing {
            get {
                return ((int)(this["Preferences_AttitudeIndicatorSmoothing"]));
            }
            set {
                this["Preferences_AttitudeIndicatorSmoothing"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("40000")]
        public int Preferences_TerminalLineBreakTime {
            get {
                return ((int)(this["Preferences_TerminalLineBreakTime"]));
            }
            set {
                this["Preferences_TerminalLineBreakTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("750")]
        public int Preferences_RFTimeout {
            get {
                return ((int)(this["Preferences_RFTimeout"]));
            }
            set {
                this["Preferences_RFTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("750")]
        public int Preferences_RTShutdown {
            get {
                return ((int)(this["Preferences_RTShutdown"]));
            }
            set {
                this["Preferences_RTShutdown"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Preferences_GridSmoothingFactor {
            get {
                return ((int)(this["Preferences_GridSmoothingFactor"]));
            }
            set {
                this["Preferences_GridSmoothingFactor"] = value;
            }
        }
    }
}
