/*
 * Lazily created, lock-guarded singleton that owns the EvnolioSDK client for the Dynamo host.
 * Construction builds the SDK with host-version metadata and a login hook, checks for a newer
 * plugin release, then flags a login prompt when no user is signed in. Callers then log in or out,
 * refresh the user's project list and keep a per-project cache of CellWrapper lists, which
 * UpdateProjects prunes of projects the user no longer has.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Evnolio.Logger;
using Evnolio.SDK;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Exceptions;
using Evnolio.SDK.Types;

using System.Collections;

namespace Evnolio.Dynamo
{
    public class SDKHolder
    {
        // Application specific variables
        private const string clientId = "YOUR_CLIENT_ID";
        private const string clientDataProgramVersion = "HostProgramVersion";
        private const string clientDataMainFile = "HostProgramMainFile";

        private const string hostName = "dynamo";
        private const string supportedBrepFormat = "sat";

        private const string evnolioPluginHost = "Evnolio-Plugin-Host";

        private static readonly ILogger Logger = LogHelper.GetLogger(Properties.Resources.DYlog);
        private static SDKHolder instance;
        private static readonly object theadLock = new object();

        public static SDKHolder Instance
        {
            get
            {
                lock (theadLock)
                {
                    if (instance == null)
                        instance = new SDKHolder();
                    return instance;
                }
            }
        }

		public HashSet<String> GuidsPullData { get { return guidsPullData; } }
		public Dictionary<String, string> GuidsValueJson { get { return guidsValueJson; } }

		public IEnumerable<Project> Projects{ get{ return projects; } }
		public IEnumerable<Type> ConverterTypes { get { return converterTypes; } }

        public EvnolioSDK EvnolioSDK { get { return evnolioSDK; } }
        public bool IsLoginPromptRequired { get; private set; }

        public bool IsLoggedIn { get { return evnolioSDK.CurrentUser != null; } }

        private HashSet<String> guidsPullData = new HashSet<string>();
		private Dictionary<String, String> guidsValueJson = new Dictionary<string, string>();

        private Dictionary<string, IEnumerable<CellWrapper>> projectKeys = new Dictionary<string, IEnumerable<CellWrapper>>();

        private List<Project> projects = new List<Project>();
        private IEnumerable<Type> converterTypes = Converters.Utils.ConverterTypes;
        // The types that the converters write: those of their IConverter<T>.
        private IList<Type> convertibleTypes = Converters.Utils.ConverterTypes.SelectMany(t => t.GetInterfaces())
            .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(Evnolio.Serialization.IConverter<>))
            .Select(i => i.GetGenericArguments()[0]).ToList();

        private EvnolioSDK evnolioSDK;
        private bool isVersionCheck;

        public event Action LoggedIn;
        public event Action LoggedOut;

        private SDKHolder()
        {
            // Must run first: CheckPluginVersion and IsLoggedIn both read evnolioSDK, which
            // InitializeSDK assigns.
            InitializeSDK();
            // check plugin version  
            CheckPluginVersion();

            // Determine if log-in dialog should be shown on button clicked callback.
            if (!IsLoggedIn)
            {
                IsLoginPromptRequired = true;
            }
        }

        public void LogIn()
        {
            // Cleared before the attempt, so a failed login does not bring the prompt back; errors
            // are logged, not rethrown, and LoggedIn fires from the SDK's OnUserLogin event rather
            // than here.
            IsLoginPromptRequired = false;
            try
            {
                EvnolioSDK.Login(string.Empty, Properties.Resources.EvnolioURL);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public void LogOut()
        {
            // Sets the prompt flag again; LoggedOut is raised only after the SDK logout returns.
            IsLoginPromptRequired = true;
            evnolioSDK.Logout();
            if (LoggedOut != null)
                LoggedOut();
        }

        public void UpdateProjects()
        {
            // if we are not logged in there is no point
            // in getting the user projects
            if (!IsLoggedIn)
            {
                projects.Clear();
                return;
            }


            evnolioSDK.CurrentUser.UpdateProjects();
            // Replaces the list, newest UpdatedDate first; the loop below then drops cached cells
            // for projects no longer in it.
            projects = evnolioSDK.CurrentUser.Projects.OrderByDescending(el => el.UpdatedDate).ToList();

            for (var i = 0; i < projectKeys.Keys.Count; i++)
            {
                var projectId = projectKeys.Keys.ElementAt(i);
                if (projects.FirstOrDefault(x => x.Id == projectId) == null)
                {
                    projectKeys.Remove(projectId);
                    // Removal shifts later keys down, so the index steps back to re-read the same
                    // position: with keys a, b, c and b gone, b is removed at i = 1, i drops to 0,
                    // then returns to 1, which now reads c.
                    i--;
                }
            }
        }

        /// <summary>
        /// Subscribes to every notification type of the project's data table; an
        /// UnsupportedCapabilityException is only logged, other exceptions reach the caller.
        /// </summary>
        public void Subscribe(Project project)
        {
            // subscribe to data table changes 
            try { project.DataTable.Subscribe(NotificationType.All); }
            catch (UnsupportedCapabilityException ex)
            {
                Logger.Error(ex);
            }
        }

        public void SetProjectCells(Project project, IEnumerable<CellWrapper> cells)
        {
            // Overwrites any earlier list stored for the same project id.
            projectKeys[project.Id] = cells;
        }

        public IEnumerable<CellWrapper> GetProjectCells(string projectId)
        {
            if (projectKeys.ContainsKey(projectId))
                return projectKeys[projectId];

            // Unknown ids get a fresh empty list, not null, and nothing is cached.
            return new List<CellWrapper>();
        }

        public void CheckPluginVersion()
        {
            // Skipped once a result for this host has been seen; a failed request or a response
            // without a dynamo entry leaves the flag false, so a later call retries.
            if(isVersionCheck) return;
            PluginVersions currentVersions = null;
            try
            {
                currentVersions = EvnolioSDK.GetSupportedVersions();
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
            }
            if (currentVersions == null || !currentVersions.Versions.ContainsKey(hostName)) return;

            isVersionCheck = true;

           // The prompt appears only when the server's latest version is strictly greater than
           // this assembly's version.
           if (currentVersions.Versions[hostName].Latest.CompareTo(Version.Parse(Constants.ASSEMBLY_VERSION)) > 0)
           {
               EvnolioSDK.ShowUpdatePrompt(IntPtr.Zero);
           }
        }

        /// <summary>
        /// Recurses into any IEnumerable and returns true at the first unsupported element; empty
        /// collections, null and primitives count as supported. A string enumerates as chars, which
        /// are primitive, so "ab" yields false.
        /// </summary>
        public bool HasUnsupportedData(object value)
        {
            if (value is IEnumerable)
            {
                foreach (var el in value as IEnumerable)
                {
                    if (HasUnsupportedData(el))
                        return true;
                }

                return false;
            }

            if (value == null || value.GetType().IsPrimitive) return false;

            // Any non-primitive type not in convertibleTypes counts as unsupported.
            return !convertibleTypes.Contains(value.GetType());
        }

        private void InitializeSDK()
        {

            string uniqueHostVersion = String.Empty;
            try
            {
                var dynamoProc = Process.GetCurrentProcess().MainModule;

                string processName = dynamoProc.ModuleName;
                string programVersion = dynamoProc.FileVersionInfo.FileVersion;

                var currentDynamoCore = AppDomain.CurrentDomain.GetAssemblies()
                    .First(x => x.GetName().Name == "DynamoCore");
                if (processName.Contains("DynamoSandbox"))
                {
                    uniqueHostVersion += "DynamoSandbox:";
                }
                else if(processName.Contains("DynamoStudio"))
                {
                    uniqueHostVersion += "DynamoStudio:";
                }
                else if(processName.Contains("Revit"))
                {
                    uniqueHostVersion += "Revit:";
                }          

                uniqueHostVersion += String.Format("{0};{1}:{2}", programVersion, hostName, currentDynamoCore.GetName().Version.ToString());
            }
            catch (Exception ex)
            {
                // Reached when, for example, no DynamoCore assembly is loaded and First throws;
                // the tag is reset to empty so the SDK still starts with blank version data.
                uniqueHostVersion = String.Empty;
                Logger.Error("Unable to get Dynamo version", ex);
            }

            var appData = new Dictionary<string, string>();
            appData[clientDataProgramVersion] = uniqueHostVersion;
            appData[clientDataMainFile] = hostName;

            evnolioSDK = new EvnolioSDK(clientId, Constants.ASSEMBLY_VERSION, appData);

            evnolioSDK.EvnolioHeaders[evnolioPluginHost] = hostName;
            // Forwards SDK logins to this class's LoggedIn event.
            evnolioSDK.OnUserLogin += EvnolioSDK_OnUserLogin;
        }

        private void EvnolioSDK_OnUserLogin(User user)
        {
            if (LoggedIn != null)
            {
                LoggedIn();
            }
        }
    }
}
