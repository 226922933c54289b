namespace ELREVEX.Views.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class MuteDialogSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static MuteDialogSettings defaultInstance = ((MuteDialogSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MuteDialogSettings())));
        
        public static MuteDialogSettings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
