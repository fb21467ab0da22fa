namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMAppDelegate {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMAppDelegate() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMAppDelegate", typeof(STMAppDelegate).Assembly);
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
        
        public static string Hide_log_window {
            get {
                return ResourceManager.GetString("Hide_log_window", resourceCulture);
            }
        }
        
        public static string Show_log_window {
            get {
                return ResourceManager.GetString("Show_log_window", resourceCulture);
            }
        }
        
        public static string ServeToMe_server_running {
            get {
                return ResourceManager.GetString("ServeToMe_server_running", resourceCulture);
            }
        }
        
        public static string The_ServeToMe_server_is_running_and_will_continue_ {
            get {
                return ResourceManager.GetString("The_ServeToMe_server_is_running_and_will_continue_", resourceCulture);
            }
        }
    }
}
