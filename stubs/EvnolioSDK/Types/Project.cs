// Stand-in of the Evnolio SDK's project (Evnolio.SDK.Types.Project): projects/{id}/project.json in the local store.
using System;
using System.Collections.Generic;
using Evnolio.SDK.Assets.Management;
using Evnolio.SDK.DataTableAPI;
using Newtonsoft.Json;

namespace Evnolio.SDK.Types
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Project
    {
        internal Project(User user, string id)
        {
            User = user;
            Id = id;
            Members = new List<string>();
            DataTable = new DataTable(this);
        }

        public string Id { get; private set; }
        [JsonProperty] public string Name { get; internal set; }
        [JsonProperty("Updated")] public DateTime UpdatedDate { get; private set; }
        [JsonProperty("ReadOnly")] public bool IsReadOnly { get; private set; }
        /// <summary>The user name of the project's creator.</summary>
        [JsonProperty] public string Creator { get; internal set; }
        public DataTable DataTable { get; private set; }

        [JsonProperty] internal List<string> Members { get; private set; }
        internal User User { get; private set; }

        internal bool HasMember(string userName)
        {
            return Creator == userName || Members.Contains(userName);
        }

        /// <summary>Reads project.json into this instance; false when the project is gone.</summary>
        internal bool Reload()
        {
            return Store.Populate(Store.PathOf("projects", Id, "project.json"), this);
        }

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

        /// <summary>Marks the project updated now, in memory and in the store.</summary>
        internal void Touch()
        {
            UpdatedDate = DateTimeOffset.FromUnixTimeMilliseconds(Store.Now()).LocalDateTime;
            Store.Write(Store.PathOf("projects", Id, "project.json"), this);
        }
    }
}
