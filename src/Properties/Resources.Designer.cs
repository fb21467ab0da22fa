namespace ServeToMe.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ServeToMe.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// The application icon, embedded as Properties/ServeToMe.ico beside this file's resx.
        /// </summary>
        internal static global::System.Drawing.Icon ServeToMe {
            get {
                return new global::System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("ServeToMe.Properties.ServeToMe.ico"));
            }
        }
        
        internal static string sparkleUrl { get { return ResourceManager.GetString("sparkleUrl"); } }
        internal static string STMSupportURLDefault { get { return ResourceManager.GetString("STMSupportURLDefault"); } }
        internal static string STMSupportURLMediaSources { get { return ResourceManager.GetString("STMSupportURLMediaSources"); } }
        internal static string STMSupportURLUserSettings { get { return ResourceManager.GetString("STMSupportURLUserSettings"); } }
        internal static string STMSupportURLExternalConnections { get { return ResourceManager.GetString("STMSupportURLExternalConnections"); } }
        internal static string STMSupportURLAdvancedSettings { get { return ResourceManager.GetString("STMSupportURLAdvancedSettings"); } }
        internal static string STMSupportURLLogfile { get { return ResourceManager.GetString("STMSupportURLLogfile"); } }
        internal static string STMSupportURLServerTestsRunning { get { return ResourceManager.GetString("STMSupportURLServerTestsRunning"); } }
        internal static string STMSupportURLServerTestsResponding { get { return ResourceManager.GetString("STMSupportURLServerTestsResponding"); } }
        internal static string STMSupportURLServerTestsBonjour { get { return ResourceManager.GetString("STMSupportURLServerTestsBonjour"); } }
        internal static string STMSupportURLServerTestsUPnP { get { return ResourceManager.GetString("STMSupportURLServerTestsUPnP"); } }
        internal static string STMSupportURLServerTestsPortMapping { get { return ResourceManager.GetString("STMSupportURLServerTestsPortMapping"); } }
        internal static string STMSupportURLServerTestsExternal { get { return ResourceManager.GetString("STMSupportURLServerTestsExternal"); } }
        internal static string STMSupportURLExternalVerification { get { return ResourceManager.GetString("STMSupportURLExternalVerification"); } }
    }
}
