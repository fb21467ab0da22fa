namespace ServeToMe.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class STMServerStatus {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal STMServerStatus() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServeToMe.Resources.STMServerStatus", typeof(STMServerStatus).Assembly);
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
        
        public static string None__UPnP_IGD_NAT_PMP_disabled_ {
            get {
                return ResourceManager.GetString("None__UPnP_IGD_NAT_PMP_disabled_", resourceCulture);
            }
        }
        
        public static string None__error_talking_to_UPnP_NAT_PMP_gateway_ {
            get {
                return ResourceManager.GetString("None__error_talking_to_UPnP_NAT_PMP_gateway_", resourceCulture);
            }
        }
        
        public static string None__no_UPnP_NAT_PMP_gateway_found_ {
            get {
                return ResourceManager.GetString("None__no_UPnP_NAT_PMP_gateway_found_", resourceCulture);
            }
        }
        
        public static string None__too_many_router_hops_to_the_internet___aka_D {
            get {
                return ResourceManager.GetString("None__too_many_router_hops_to_the_internet___aka_D", resourceCulture);
            }
        }
        
        public static string Verifying_external_accessibility___ {
            get {
                return ResourceManager.GetString("Verifying_external_accessibility___", resourceCulture);
            }
        }
        
        public static string Waiting_for_UPnP_NAT_PMP_gateway_to_respond___ {
            get {
                return ResourceManager.GetString("Waiting_for_UPnP_NAT_PMP_gateway_to_respond___", resourceCulture);
            }
        }
        
        public static string successfully_verified_at {
            get {
                return ResourceManager.GetString("successfully_verified_at", resourceCulture);
            }
        }
        
        public static string unverified {
            get {
                return ResourceManager.GetString("unverified", resourceCulture);
            }
        }
        
        public static string verification_failed__port_forward_or_firewall_prob {
            get {
                return ResourceManager.GetString("verification_failed__port_forward_or_firewall_prob", resourceCulture);
            }
        }
        
        public static string verification_failed__probably_blocked_by_firewall {
            get {
                return ResourceManager.GetString("verification_failed__probably_blocked_by_firewall", resourceCulture);
            }
        }
    }
}
