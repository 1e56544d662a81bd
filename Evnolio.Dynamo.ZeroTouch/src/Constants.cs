using Autodesk.DesignScript.Runtime;

using Dynamo.Graph.Nodes;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle(Constants.ASSEMBLY_NAME)]
[assembly: AssemblyDescription("Reference implementation of a Dynamo extension")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany(Constants.AUTHOR)]
[assembly: AssemblyProduct(Constants.ASSEMBLY_NAME)]
[assembly: AssemblyCopyright(Constants.COPYRIGHT)]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion(Constants.ASSEMBLY_VERSION)]
[assembly: AssemblyFileVersion(Constants.ASSEMBLY_VERSION)]
[assembly: AssemblyInformationalVersion(Constants.ASSEMBLY_VERSION)]


internal static class Constants
{
    public const string ASSEMBLY_VERSION = "2.1.26.702";
    public const string ASSEMBLY_NAME = "Evnolio Dynamo plugin (64-bit)";
    public const string AUTHOR = "TordaVio, Inc.";
    public const string COPYRIGHT = "Copyright © TordaVio, Inc. 2015";
}
