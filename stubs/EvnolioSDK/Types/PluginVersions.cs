// Stand-in of the Evnolio SDK's supported plug-in versions (Evnolio.SDK.Types), read from the local store's versions.json.
using System;
using System.Collections.Generic;

namespace Evnolio.SDK.Types
{
    public class PluginVersions
    {
        internal PluginVersions(Dictionary<string, PluginVersion> versions)
        {
            Versions = versions ?? new Dictionary<string, PluginVersion>();
        }

        /// <summary>Per host name (for example "dynamo").</summary>
        public Dictionary<string, PluginVersion> Versions { get; private set; }
    }

    public class PluginVersion
    {
        public Version Latest { get; set; }
    }
}
