namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMMainMenu {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMMainMenu() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMMainMenu", typeof(STMMainMenu).Assembly);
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
        
        public static string _29_title {
            get {
                return ResourceManager.GetString("_29_title", resourceCulture);
            }
        }
        
        public static string _540_title {
            get {
                return ResourceManager.GetString("_540_title", resourceCulture);
            }
        }
        
        public static string _541_title {
            get {
                return ResourceManager.GetString("_541_title", resourceCulture);
            }
        }
        
        public static string _546_title {
            get {
                return ResourceManager.GetString("_546_title", resourceCulture);
            }
        }
        
        public static string _564_title {
            get {
                return ResourceManager.GetString("_564_title", resourceCulture);
            }
        }
        
        public static string _565_title {
            get {
                return ResourceManager.GetString("_565_title", resourceCulture);
            }
        }
        
        public static string _566_title {
            get {
                return ResourceManager.GetString("_566_title", resourceCulture);
            }
        }
        
        public static string _567_title {
            get {
                return ResourceManager.GetString("_567_title", resourceCulture);
            }
        }
        
        public static string _569_title {
            get {
                return ResourceManager.GetString("_569_title", resourceCulture);
            }
        }
        
        public static string _570_title {
            get {
                return ResourceManager.GetString("_570_title", resourceCulture);
            }
        }
        
        public static string _571_title {
            get {
                return ResourceManager.GetString("_571_title", resourceCulture);
            }
        }
        
        public static string _572_title {
            get {
                return ResourceManager.GetString("_572_title", resourceCulture);
            }
        }
        
        public static string _573_title {
            get {
                return ResourceManager.GetString("_573_title", resourceCulture);
            }
        }
        
        public static string _574_title {
            get {
                return ResourceManager.GetString("_574_title", resourceCulture);
            }
        }
        
        public static string _576_title {
            get {
                return ResourceManager.GetString("_576_title", resourceCulture);
            }
        }
        
        public static string _577_title {
            get {
                return ResourceManager.GetString("_577_title", resourceCulture);
            }
        }
        
        public static string _578_title {
            get {
                return ResourceManager.GetString("_578_title", resourceCulture);
            }
        }
        
        public static string _579_title {
            get {
                return ResourceManager.GetString("_579_title", resourceCulture);
            }
        }
        
        public static string _580_title {
            get {
                return ResourceManager.GetString("_580_title", resourceCulture);
            }
        }
        
        public static string _581_title {
            get {
                return ResourceManager.GetString("_581_title", resourceCulture);
            }
        }
        
        public static string _582_title {
            get {
                return ResourceManager.GetString("_582_title", resourceCulture);
            }
        }
        
        public static string _583_title {
            get {
                return ResourceManager.GetString("_583_title", resourceCulture);
            }
        }
        
        public static string _584_title {
            get {
                return ResourceManager.GetString("_584_title", resourceCulture);
            }
        }
        
        public static string _585_title {
            get {
                return ResourceManager.GetString("_585_title", resourceCulture);
            }
        }
        
        public static string _586_title {
            get {
                return ResourceManager.GetString("_586_title", resourceCulture);
            }
        }
        
        public static string _587_title {
            get {
                return ResourceManager.GetString("_587_title", resourceCulture);
            }
        }
        
        public static string _588_title {
            get {
                return ResourceManager.GetString("_588_title", resourceCulture);
            }
        }
        
        public static string _589_title {
            get {
                return ResourceManager.GetString("_589_title", resourceCulture);
            }
        }
        
        public static string _591_title {
            get {
                return ResourceManager.GetString("_591_title", resourceCulture);
            }
        }
        
        public static string _592_title {
            get {
                return ResourceManager.GetString("_592_title", resourceCulture);
            }
        }
        
        public static string _593_title {
            get {
                return ResourceManager.GetString("_593_title", resourceCulture);
            }
        }
        
        public static string _594_title {
            get {
                return ResourceManager.GetString("_594_title", resourceCulture);
            }
        }
        
        public static string _595_title {
            get {
                return ResourceManager.GetString("_595_title", resourceCulture);
            }
        }
        
        public static string _596_title {
            get {
                return ResourceManager.GetString("_596_title", resourceCulture);
            }
        }
        
        public static string _597_title {
            get {
                return ResourceManager.GetString("_597_title", resourceCulture);
            }
        }
        
        public static string _598_title {
            get {
                return ResourceManager.GetString("_598_title", resourceCulture);
            }
        }
        
        public static string _599_title {
            get {
                return ResourceManager.GetString("_599_title", resourceCulture);
            }
        }
        
        public static string _601_title {
            get {
                return ResourceManager.GetString("_601_title", resourceCulture);
            }
        }
        
        public static string _602_title {
            get {
                return ResourceManager.GetString("_602_title", resourceCulture);
            }
        }
        
        public static string _603_title {
            get {
                return ResourceManager.GetString("_603_title", resourceCulture);
            }
        }
        
        public static string _604_title {
            get {
                return ResourceManager.GetString("_604_title", resourceCulture);
            }
        }
        
        public static string _605_title {
            get {
                return ResourceManager.GetString("_605_title", resourceCulture);
            }
        }
        
        public static string _606_title {
            get {
                return ResourceManager.GetString("_606_title", resourceCulture);
            }
        }
        
        public static string _607_title {
            get {
                return ResourceManager.GetString("_607_title", resourceCulture);
            }
        }
        
        public static string _608_title {
            get {
                return ResourceManager.GetString("_608_title", resourceCulture);
            }
        }
        
        public static string _609_title {
            get {
                return ResourceManager.GetString("_609_title", resourceCulture);
            }
        }
        
        public static string _635_title {
            get {
                return ResourceManager.GetString("_635_title", resourceCulture);
            }
        }
        
        public static string _642_title {
            get {
                return ResourceManager.GetString("_642_title", resourceCulture);
            }
        }
        
        public static string _643_title {
            get {
                return ResourceManager.GetString("_643_title", resourceCulture);
            }
        }
        
        public static string _644_title {
            get {
                return ResourceManager.GetString("_644_title", resourceCulture);
            }
        }
        
        public static string _645_title {
            get {
                return ResourceManager.GetString("_645_title", resourceCulture);
            }
        }
        
        public static string _647_title {
            get {
                return ResourceManager.GetString("_647_title", resourceCulture);
            }
        }
        
        public static string _651_title {
            get {
                return ResourceManager.GetString("_651_title", resourceCulture);
            }
        }
        
        public static string _652_title {
            get {
                return ResourceManager.GetString("_652_title", resourceCulture);
            }
        }
        
        public static string _653_title {
            get {
                return ResourceManager.GetString("_653_title", resourceCulture);
            }
        }
        
        public static string _655_title {
            get {
                return ResourceManager.GetString("_655_title", resourceCulture);
            }
        }
        
        public static string _656_title {
            get {
                return ResourceManager.GetString("_656_title", resourceCulture);
            }
        }
        
        public static string _657_title {
            get {
                return ResourceManager.GetString("_657_title", resourceCulture);
            }
        }
        
        public static string _661_title {
            get {
                return ResourceManager.GetString("_661_title", resourceCulture);
            }
        }
        
        public static string _663_title {
            get {
                return ResourceManager.GetString("_663_title", resourceCulture);
            }
        }
        
        public static string _664_title {
            get {
                return ResourceManager.GetString("_664_title", resourceCulture);
            }
        }
        
        public static string _665_title {
            get {
                return ResourceManager.GetString("_665_title", resourceCulture);
            }
        }
        
        public static string _667_title {
            get {
                return ResourceManager.GetString("_667_title", resourceCulture);
            }
        }
        
        public static string _668_title {
            get {
                return ResourceManager.GetString("_668_title", resourceCulture);
            }
        }
        
        public static string _674_title {
            get {
                return ResourceManager.GetString("_674_title", resourceCulture);
            }
        }
        
        public static string _677_title {
            get {
                return ResourceManager.GetString("_677_title", resourceCulture);
            }
        }
        
        public static string _694_title {
            get {
                return ResourceManager.GetString("_694_title", resourceCulture);
            }
        }
        
        public static string _695_title {
            get {
                return ResourceManager.GetString("_695_title", resourceCulture);
            }
        }
        
        public static string _706_title {
            get {
                return ResourceManager.GetString("_706_title", resourceCulture);
            }
        }
        
        public static string _712_title {
            get {
                return ResourceManager.GetString("_712_title", resourceCulture);
            }
        }
    }
}
