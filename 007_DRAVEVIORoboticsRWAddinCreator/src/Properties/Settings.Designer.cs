namespace DRAVEVIO.Robotics.RWAddinCreator.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.7.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LatestProjectPath {
            get {
                return ((string)(this["LatestProjectPath"]));
            }
            set {
                this["LatestProjectPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LatestAddOptPath {
            get {
                return ((string)(this["LatestAddOptPath"]));
            }
            set {
                this["LatestAddOptPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LatestOpenedProjectPath {
            get {
                return ((string)(this["LatestOpenedProjectPath"]));
            }
            set {
                this["LatestOpenedProjectPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentProjectFilePaths {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentProjectFilePaths"]));
            }
            set {
                this["RecentProjectFilePaths"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PublisherCertFilePath {
            get {
                return ((string)(this["PublisherCertFilePath"]));
            }
            set {
                this["PublisherCertFilePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicensingCertFilePath {
            get {
                return ((string)(this["LicensingCertFilePath"]));
            }
            set {
                this["LicensingCertFilePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PublisherStoreCertThumbprint {
            get {
                return ((string)(this["PublisherStoreCertThumbprint"]));
            }
            set {
                this["PublisherStoreCertThumbprint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicensingStoreCertThumbprint {
            get {
                return ((string)(this["LicensingStoreCertThumbprint"]));
            }
            set {
                this["LicensingStoreCertThumbprint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableVersion7Addins {
            get {
                return ((bool)(this["EnableVersion7Addins"]));
            }
            set {
                this["EnableVersion7Addins"] = value;
            }
        }
    }
}
