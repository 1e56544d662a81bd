// Stand-in of the Evnolio SDK's signed-in user (Evnolio.SDK.Types.User): the projects of the local store that name the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evnolio.SDK.Account;
using Evnolio.SDK.Assets.Management;
using Evnolio.SDK.Exceptions;

namespace Evnolio.SDK.Types
{
    public class User
    {
        internal User(EvnolioSDK sdk, string userName, UserAccount account)
        {
            Sdk = sdk;
            UserName = userName;
            FirstName = account.FirstName;
            LastName = account.LastName;
            Projects = new List<Project>();
            Load();
        }

        /// <summary>The user's projects, most recently updated first, as of the sign-in or the last UpdateProjects.</summary>
        public List<Project> Projects { get; private set; }
        public List<Project> UserProjects { get { return Projects; } }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }

        /// <summary>First and last name, or the user name when the store gives neither.</summary>
        public string FullName
        {
            get
            {
                var name = string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrEmpty(n)));
                return name.Length > 0 ? name : UserName;
            }
        }

        internal EvnolioSDK Sdk { get; private set; }
        internal string UserName { get; private set; }
        internal bool IsSignedIn { get { return Sdk.CurrentUser != null && Sdk.CurrentUser.UserName == UserName; } }

        /// <summary>Reads the project list again; projects already listed keep their instance (and its subscriptions).</summary>
        public void UpdateProjects()
        {
            CheckSignedIn();
            Load();
        }

        /// <summary>A new project of this user, listed first; null for an empty name.</summary>
        public Project CreateNewProject(string name)
        {
            CheckSignedIn();
            if (string.IsNullOrWhiteSpace(name))
                return null;
            var project = new Project(this, Guid.NewGuid().ToString("N")) { Name = name, Creator = UserName };
            project.Members.Add(UserName);
            lock (Store.Sync)
                project.Touch();
            Projects.Insert(0, project);
            return project;
        }

        internal void CheckSignedIn()
        {
            if (!IsSignedIn)
                throw new UnathorizedException("No user is signed in.");
        }

        private void Load()
        {
            lock (Store.Sync)
            {
                var folder = Store.PathOf("projects");
                var found = new List<Project>();
                foreach (var id in Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName) : new string[0])
                {
                    var project = Projects.FirstOrDefault(p => p.Id == id) ?? new Project(this, id);
                    if (project.Reload() && project.HasMember(UserName))
                        found.Add(project);
                }
                Projects.Clear();
                Projects.AddRange(found.OrderByDescending(p => p.UpdatedDate));
            }
        }
    }
}
