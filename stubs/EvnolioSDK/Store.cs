// Stand-in of the Evnolio cloud service's storage: a folder on this machine (EVNOLIO_STORE) holding JSON files.
using System;
using System.IO;
using Evnolio.SDK.Exceptions;
using Newtonsoft.Json;

namespace Evnolio.SDK.Assets.Management
{
    /// <summary>
    /// The folder that replaces the service: users.json, session.json, versions.json,
    /// projects/{projectId}/project.json, projects/{projectId}/cells/{cellId}.json and {cellId}.value.
    /// </summary>
    internal static class Store
    {
        internal static readonly object Sync = new object();
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateTimeZoneHandling = DateTimeZoneHandling.Local
        };
        private static long lastTime;

        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("EVNOLIO_STORE");
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evnolio", "Store")
                    : root;
            }
        }

        /// <summary>The user that signs in where the service would ask in a browser (EVNOLIO_USER).</summary>
        internal static string User
        {
            get { return Environment.GetEnvironmentVariable("EVNOLIO_USER"); }
        }

        /// <summary>A path in the store. A store folder that does not exist is a service that cannot be reached.</summary>
        internal static string PathOf(params string[] parts)
        {
            var root = Root;
            if (!Directory.Exists(root))
                throw new NetworkException(string.Format("The Evnolio store '{0}' cannot be reached.", root));
            return Path.Combine(root, Path.Combine(parts));
        }

        internal static T Read<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), settings) : null;
        }

        internal static bool Populate(string path, object target)
        {
            if (!File.Exists(path))
                return false;
            JsonConvert.PopulateObject(File.ReadAllText(path), target, settings);
            return true;
        }

        internal static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented, settings));
        }

        /// <summary>Milliseconds since 1970 (UTC), never the same twice in this process, so "newest first" has no ties.</summary>
        internal static long Now()
        {
            lock (Sync)
            {
                lastTime = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastTime + 1);
                return lastTime;
            }
        }
    }
}
