namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMAdvancedTabViewController {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMAdvancedTabViewController() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMAdvancedTabViewController", typeof(STMAdvancedTabViewController).Assembly);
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
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string Clear_metadata_cache {
            get {
                return ResourceManager.GetString("Clear_metadata_cache", resourceCulture);
            }
        }
        
        public static string The_server_must_be_stopped_to_clear_the_metadata_c {
            get {
                return ResourceManager.GetString("The_server_must_be_stopped_to_clear_the_metadata_c", resourceCulture);
            }
        }
        
        public static string _Invalid_ {
            get {
                return ResourceManager.GetString("_Invalid_", resourceCulture);
            }
        }
        
        public static string _ld_MB {
            get {
                return ResourceManager.GetString("_ld_MB", resourceCulture);
            }
        }
        
        public static string _ld_items___ld_MB {
            get {
                return ResourceManager.GetString("_ld_items___ld_MB", resourceCulture);
            }
        }
        
        public static string _ld_items___ld_MB__Processing__ld_items_ {
            get {
                return ResourceManager.GetString("_ld_items___ld_MB__Processing__ld_items_", resourceCulture);
            }
        }
    }
}
