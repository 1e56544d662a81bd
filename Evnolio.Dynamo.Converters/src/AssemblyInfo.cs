using System.Reflection;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

[assembly: AssemblyTitle(Constants.ASSEMBLY_NAME)]
[assembly: AssemblyDescription("Provides import/export capabilities between Dynamo Geometry and Evnolio.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany(Constants.AUTHOR)]
[assembly: AssemblyProduct(Constants.ASSEMBLY_NAME)]
[assembly: AssemblyCopyright(Constants.COPYRIGHT)]
[assembly: AssemblyTrademark(Constants.ASSEMBLY_NAME)]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("203A5EB5-89E6-41CA-85FC-CADAC60F0E04")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion(Constants.ASSEMBLY_VERSION)]
