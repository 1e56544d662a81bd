// Stand-in of the Evnolio SDK's project (Evnolio.SDK.Types.Project).
using System;

namespace Evnolio.SDK.Types
{
    public class Project
    {
        /// <summary>
        /// No brep converter is available here: content already in the wanted format is returned
        /// as it is, any other conversion throws.
        /// </summary>
        public string ConvertBrep(string content, string fromFormat, string toFormat)
        {
            if (string.Equals(fromFormat, toFormat, StringComparison.OrdinalIgnoreCase))
                return content;
            throw new NotSupportedException(string.Format("No converter of breps from {0} to {1} here.", fromFormat, toFormat));
        }
    }
}
