using System;
using System.IO;
using System.Linq;
using Evnolio.Dynamo;
using Evnolio.SDK;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;
using Xunit;

namespace Evnolio.Tests
{
    /// <summary>
    /// A fresh store on this machine (EVNOLIO_STORE) with one user, signed in through the plug-in's SDK session.
    /// The plug-in's state is process-wide, so every test that uses it is in this collection and they run one at a time.
    /// </summary>
    public class StoreFixture
    {
        public const string User = "alice";
        public const string Password = "secret";

        public StoreFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "evnolio-store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("EVNOLIO_STORE", Root);
            File.WriteAllText(Path.Combine(Root, "users.json"), "{\"" + User + "\": {\"Password\": \"" + Password + "\"}}");
            SignIn();
        }

        public string Root { get; private set; }

        public void SignIn()
        {
            SDKHolder.Instance.EvnolioSDK.Login(User, Password, false);
        }

        /// <summary>
        /// Another session of the store's user, as another client (a host plug-in of the SDK libraries) opens one.
        /// </summary>
        public static EvnolioSDK Session()
        {
            var session = new EvnolioSDK("Tests", "1.0", null);
            session.Login(User, Password, false);
            return session;
        }

        /// <summary>
        /// Puts a project of the user in the store with keys made in the order given (the last is the newest).
        /// </summary>
        public Project NewProject(params string[] keyLabels)
        {
            var id = Guid.NewGuid().ToString("N");
            var folder = Path.Combine(Root, "projects", id);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "project.json"), "{\"Name\": \"Tower " + id.Substring(0, 4) + "\", \"Creator\": \"" + User + "\"}");
            SDKHolder.Instance.UpdateProjects();
            var project = SDKHolder.Instance.Projects.First(p => p.Id == id);
            foreach (var label in keyLabels)
                project.DataTable.CreateCell(Stream.Null, new ClientMetadata { Label = label });
            return project;
        }

        public static CellWrapper Key(Project project, string label)
        {
            return new CellWrapper(project, project.DataTable.Cells.First(c => c.ClientMetadata.Label == label));
        }

        public static string ValueOf(CellWrapper key)
        {
            using (var stream = key.Project.DataTable.GetCell(key.Cell.CellId, true, true).Value.Stream)
                return stream.GetStringFromStream();
        }
    }

    [CollectionDefinition("Store")]
    public class StoreCollection : ICollectionFixture<StoreFixture>
    {
    }
}
