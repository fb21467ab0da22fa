using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ServeToMe")]
[assembly: AssemblyDescription("Control panel for the ServeToMe media server")]
[assembly: AssemblyProduct("ServeToMe")]
[assembly: AssemblyCopyright("Copyright \u00a9 ServeToMe")]
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("4.0.135.0")]
[assembly: AssemblyFileVersion("4.0.135.0")]
