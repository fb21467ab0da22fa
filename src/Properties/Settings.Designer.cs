namespace ServeToMe.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocalAddressPreferredInterfaceName {
            get { return ((string)(this["LocalAddressPreferredInterfaceName"])); }
            set { this["LocalAddressPreferredInterfaceName"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LocalAddressPreferIPv6 {
            get { return ((bool)(this["LocalAddressPreferIPv6"])); }
            set { this["LocalAddressPreferIPv6"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WarnedAboutStillRunning {
            get { return ((bool)(this["WarnedAboutStillRunning"])); }
            set { this["WarnedAboutStillRunning"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ServerLogLevel {
            get { return ((int)(this["ServerLogLevel"])); }
            set { this["ServerLogLevel"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WantNotificationIcon {
            get { return ((bool)(this["WantNotificationIcon"])); }
            set { this["WantNotificationIcon"] = value; }
        }
    }
}
