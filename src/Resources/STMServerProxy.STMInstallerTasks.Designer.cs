namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMServerProxy_STMInstallerTasks {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMServerProxy_STMInstallerTasks() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMServerProxy+STMInstallerTasks", typeof(STMServerProxy_STMInstallerTasks).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        
        public static string A_failure_occurred_trying_to_reset_the_ServeToMe_s {
            get {
                return ResourceManager.GetString("A_failure_occurred_trying_to_reset_the_ServeToMe_s", resourceCulture);
            }
        }
        
        public static string A_failure_occurred_trying_to_uninstall_the_ServeTo {
            get {
                return ResourceManager.GetString("A_failure_occurred_trying_to_uninstall_the_ServeTo", resourceCulture);
            }
        }
        
        public static string Installation_of_the_helper_tool_appeared_to_succee {
            get {
                return ResourceManager.GetString("Installation_of_the_helper_tool_appeared_to_succee", resourceCulture);
            }
        }
        
        public static string ServeToMe_Install_Error {
            get {
                return ResourceManager.GetString("ServeToMe_Install_Error", resourceCulture);
            }
        }
        
        public static string ServeToMe_server_component_installer_ {
            get {
                return ResourceManager.GetString("ServeToMe_server_component_installer_", resourceCulture);
            }
        }
        
        public static string ServeToMe_server_component_uninstaller_ {
            get {
                return ResourceManager.GetString("ServeToMe_server_component_uninstaller_", resourceCulture);
            }
        }
        
        public static string ServeToMe_server_component_version____is_now_insta {
            get {
                return ResourceManager.GetString("ServeToMe_server_component_version____is_now_insta", resourceCulture);
            }
        }
        
        public static string ServeToMe_server_installed {
            get {
                return ResourceManager.GetString("ServeToMe_server_installed", resourceCulture);
            }
        }
        
        public static string ServeToMe_Settings_Error {
            get {
                return ResourceManager.GetString("ServeToMe_Settings_Error", resourceCulture);
            }
        }
        
        public static string ServeToMe_Uninstall_Error {
            get {
                return ResourceManager.GetString("ServeToMe_Uninstall_Error", resourceCulture);
            }
        }
        
        public static string Unable_to_create_server_settings_directory_ {
            get {
                return ResourceManager.GetString("Unable_to_create_server_settings_directory_", resourceCulture);
            }
        }
        
        public static string Unable_to_install_ServeToMe_server_ {
            get {
                return ResourceManager.GetString("Unable_to_install_ServeToMe_server_", resourceCulture);
            }
        }
        
        public static string Unable_to_write_incoming_settings_file_for_server_ {
            get {
                return ResourceManager.GetString("Unable_to_write_incoming_settings_file_for_server_", resourceCulture);
            }
        }
    }
}
