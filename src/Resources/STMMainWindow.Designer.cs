namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMMainWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMMainWindow() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMMainWindow", typeof(STMMainWindow).Assembly);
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
        
        public static string _1_title {
            get {
                return ResourceManager.GetString("_1_title", resourceCulture);
            }
        }
        
        public static string _262_title {
            get {
                return ResourceManager.GetString("_262_title", resourceCulture);
            }
        }
        
        public static string _269_title {
            get {
                return ResourceManager.GetString("_269_title", resourceCulture);
            }
        }
        
        public static string _388_title {
            get {
                return ResourceManager.GetString("_388_title", resourceCulture);
            }
        }
        
        public static string _389_title {
            get {
                return ResourceManager.GetString("_389_title", resourceCulture);
            }
        }
        
        public static string _390_title {
            get {
                return ResourceManager.GetString("_390_title", resourceCulture);
            }
        }
        
        public static string _482_label {
            get {
                return ResourceManager.GetString("_482_label", resourceCulture);
            }
        }
        
        public static string _483_label {
            get {
                return ResourceManager.GetString("_483_label", resourceCulture);
            }
        }
        
        public static string _497_title {
            get {
                return ResourceManager.GetString("_497_title", resourceCulture);
            }
        }
        
        public static string _505_title {
            get {
                return ResourceManager.GetString("_505_title", resourceCulture);
            }
        }
        
        public static string _532_label {
            get {
                return ResourceManager.GetString("_532_label", resourceCulture);
            }
        }
        
        public static string _534_label {
            get {
                return ResourceManager.GetString("_534_label", resourceCulture);
            }
        }
        
        public static string _539_title {
            get {
                return ResourceManager.GetString("_539_title", resourceCulture);
            }
        }
        
        public static string _543_title {
            get {
                return ResourceManager.GetString("_543_title", resourceCulture);
            }
        }
        
        public static string _545_title {
            get {
                return ResourceManager.GetString("_545_title", resourceCulture);
            }
        }
        
        public static string _812_title {
            get {
                return ResourceManager.GetString("_812_title", resourceCulture);
            }
        }
        
        public static string _813_title {
            get {
                return ResourceManager.GetString("_813_title", resourceCulture);
            }
        }
        
        public static string _814_title {
            get {
                return ResourceManager.GetString("_814_title", resourceCulture);
            }
        }
        
        public static string _923_title {
            get {
                return ResourceManager.GetString("_923_title", resourceCulture);
            }
        }
        
        public static string _935_title {
            get {
                return ResourceManager.GetString("_935_title", resourceCulture);
            }
        }
    }
}
