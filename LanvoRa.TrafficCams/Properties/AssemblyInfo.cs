using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Traffic Cams")]
[assembly: AssemblyProduct("Traffic Cams")]
[assembly: ComVisible(false)]
[assembly: Guid("5f0c6b1e-2d7a-4c39-9a61-0e8b7d3c4a21")]

// The data requests send Major.Minor of this version, and the about page shows it.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
