// Stand-in for the installed platform's VALRELIO.Org.Metadata assembly: its assembly attributes, as a metadata project's template gives them.
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("VALRELIO.Org.Metadata")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyProduct("VALRELIO.Org.Metadata")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
