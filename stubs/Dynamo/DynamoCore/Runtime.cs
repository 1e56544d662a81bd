// Stand-in of the DesignScript runtime attributes (Autodesk.DesignScript.Runtime) that the plug-in's nodes carry.
using System;

namespace Autodesk.DesignScript.Runtime
{
    /// <summary>
    /// Marks a member as shown (or hidden) in the host's node library.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible)
        {
            Visible = visible;
        }

        public bool Visible { get; private set; }
    }

    /// <summary>
    /// Marks a parameter that takes a list of any depth as it is, without replication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ArbitraryDimensionArrayImportAttribute : Attribute
    {
    }
}
