using System.Reflection;

[assembly: AssemblyCopyright("Copyright \u00a9 ServeToMe")]

[assembly: AssemblyVersion("4.0.135.0")]
[assembly: AssemblyFileVersion("4.0.135.0")]
