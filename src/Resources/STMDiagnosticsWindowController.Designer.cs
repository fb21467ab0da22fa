namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMDiagnosticsWindowController {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMDiagnosticsWindowController() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMDiagnosticsWindowController", typeof(STMDiagnosticsWindowController).Assembly);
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
        
        public static string Automatic_local_discovery {
            get {
                return ResourceManager.GetString("Automatic_local_discovery", resourceCulture);
            }
        }
        
        public static string Bonjour_service_not_created_ {
            get {
                return ResourceManager.GetString("Bonjour_service_not_created_", resourceCulture);
            }
        }
        
        public static string Can_external_clients_connect_ {
            get {
                return ResourceManager.GetString("Can_external_clients_connect_", resourceCulture);
            }
        }
        
        public static string Could_a_UPnP_IGD_or_NAT_PMP_service_be_found_ {
            get {
                return ResourceManager.GetString("Could_a_UPnP_IGD_or_NAT_PMP_service_be_found_", resourceCulture);
            }
        }
        
        public static string Did_the_Bonjour_service_creation_succeed_ {
            get {
                return ResourceManager.GetString("Did_the_Bonjour_service_creation_succeed_", resourceCulture);
            }
        }
        
        public static string Did_the_port_mapping_succeed_ {
            get {
                return ResourceManager.GetString("Did_the_port_mapping_succeed_", resourceCulture);
            }
        }
        
        public static string External_access_tests {
            get {
                return ResourceManager.GetString("External_access_tests", resourceCulture);
            }
        }
        
        public static string Is_the_server_responding_to_connections_ {
            get {
                return ResourceManager.GetString("Is_the_server_responding_to_connections_", resourceCulture);
            }
        }
        
        public static string Is_the_servetome_server_installed_and_running_ {
            get {
                return ResourceManager.GetString("Is_the_servetome_server_installed_and_running_", resourceCulture);
            }
        }
        
        public static string Portmapping_failed_ {
            get {
                return ResourceManager.GetString("Portmapping_failed_", resourceCulture);
            }
        }
        
        public static string Required_server_directories_not_created_ {
            get {
                return ResourceManager.GetString("Required_server_directories_not_created_", resourceCulture);
            }
        }
        
        public static string Server_is_not_installed_ {
            get {
                return ResourceManager.GetString("Server_is_not_installed_", resourceCulture);
            }
        }
        
        public static string Server_tests {
            get {
                return ResourceManager.GetString("Server_tests", resourceCulture);
            }
        }
        
        public static string The_server_is_running_on_network_interface_____as_ {
            get {
                return ResourceManager.GetString("The_server_is_running_on_network_interface_____as_", resourceCulture);
            }
        }
        
        public static string This_diagnosis_won_t_typically_detect_____If_the_M {
            get {
                return ResourceManager.GetString("This_diagnosis_won_t_typically_detect_____If_the_M", resourceCulture);
            }
        }
        
        public static string Timeout__computer_can_t_be_reached_ {
            get {
                return ResourceManager.GetString("Timeout__computer_can_t_be_reached_", resourceCulture);
            }
        }
    }
}
