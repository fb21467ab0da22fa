namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMMainWindowController {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMMainWindowController() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMMainWindowController", typeof(STMMainWindowController).Assembly);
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
        
        public static string Hostname {
            get {
                return ResourceManager.GetString("Hostname", resourceCulture);
            }
        }
        
        public static string If_you_experience_repeated_problems__follow_the_in {
            get {
                return ResourceManager.GetString("If_you_experience_repeated_problems__follow_the_in", resourceCulture);
            }
        }
        
        public static string ServeToMe_Server_exited_with_error {
            get {
                return ResourceManager.GetString("ServeToMe_Server_exited_with_error", resourceCulture);
            }
        }
        
        public static string The_ServeToMe_Server_could_not_start_because_the_d {
            get {
                return ResourceManager.GetString("The_ServeToMe_Server_could_not_start_because_the_d", resourceCulture);
            }
        }
        
        public static string The_previous_instance_of_the_ServeToMe_Server_exit {
            get {
                return ResourceManager.GetString("The_previous_instance_of_the_ServeToMe_Server_exit", resourceCulture);
            }
        }
        
        public static string not_available {
            get {
                return ResourceManager.GetString("not_available", resourceCulture);
            }
        }
    }
}
