using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("ServeToMe")]
[assembly: AssemblyDescription("Control panel for the ServeToMe media server")]
[assembly: AssemblyProduct("ServeToMe")]
[assembly: AssemblyCopyright("Copyright \u00a9 ServeToMe")]
[assembly: ComVisible(false)]

// Default styles of the custom controls are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: AssemblyVersion("4.0.135.0")]
[assembly: AssemblyFileVersion("4.0.135.0")]
