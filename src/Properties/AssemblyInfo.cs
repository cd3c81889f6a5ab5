using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("GitHub")]
[assembly: AssemblyDescription("Desktop Git client")]
[assembly: AssemblyProduct("GitHub")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ComVisible(false)]
