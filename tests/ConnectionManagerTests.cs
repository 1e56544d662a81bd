/*
 * Tests the connection manager against the shared store. Each test signs in a new session whose
 * user gets a new project "Tower" with one key labelled "Height", and links connections to that
 * key. The tests check reads and writes, and the DataChanged events raised when a second session
 * of the same user changes the key. They also check how adding, removing, replacing and clearing
 * connections changes subscriptions, and how connections are saved and restored as binary data.
 * The rest covers read failures and the status text of a connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evnolio.SDK;
using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.ConnectionManager.UI;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Exceptions;
using Evnolio.SDK.Types;
using Xunit;

namespace Evnolio.Tests
{
    /// <summary>
    /// Tests in the xUnit collection "Store" never run in parallel with each other and share one
    /// StoreFixture, so they do not write to the store at the same time.
    /// </summary>
    [Collection("Store")]
    public class ConnectionManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own session, project and
        /// key.
        /// </summary>
        private readonly EvnolioSDK sdk;
        private readonly Project project;
        private readonly CellInfo key;

        /// <summary>A session of the store's user, who has a new project with one key.</summary>
        public ConnectionManagerTests(StoreFixture store)
        {
            sdk = StoreFixture.Session();
            project = sdk.CurrentUser.CreateNewProject("Tower");
            // The label given here is what Link copies into CellLabel, and what the restore test
            // expects back as "Height".
            key = project.DataTable.Create(userMetadata: new ClientMetadata { Label = "Height" });
        }

        private EvnolioConnection Link(CellInfo cell)
        {
            // A FromEvnolio connection that names its project and key by id. The names are copied
            // too, and the restore test checks that they come back.
            return new EvnolioConnection(ConnectionDirection.FromEvnolio)
            {
                ProjectId = project.Id,
                ProjectName = project.Name,
                CellId = cell.CellId,
                CellLabel = cell.ClientMetadata.Label,
            };
        }

        /// <summary>The same project, as another session (another client of the same user) sees it.</summary>
        private DataTable TableOfAnotherSession()
        {
            // A new session reads the project list from the store again, so Single finds the
            // project made in the constructor. Writes through its table count as changes by
            // another client of the same user.
            return StoreFixture.Session().CurrentUser.UserProjects.Single(p => p.Id == project.Id).DataTable;
        }

        [Fact]
        public async Task ValueWrittenWithSetIsReadBackWithGet()
        {
            var manager = new EvnolioConnectionManager(sdk);
            var connection = Link(key);
            manager.AddConnection(connection);

            // Set takes the value as a stream and Get returns the stored text unchanged, here
            // "[1,2,3]".
            manager.SDK.Set(connection, StreamUtils.GenerateStreamFromString("[1,2,3]"));
            Assert.Equal("[1,2,3]", manager.SDK.Get(connection));

            await manager.SDK.SetAsync(connection, StreamUtils.GenerateStreamFromString("{\"h\":12.5}"));
            Assert.Equal("{\"h\":12.5}", await manager.SDK.GetAsync(connection));
            // After a write, the connection's ServerLastUpdatedDate equals the modify date that
            // the store now holds for the key.
            Assert.Equal(project.DataTable.Get(key.CellId, false, true).Info.Metadata.Modify.GetDate(), connection.ServerLastUpdatedDate);
        }

        [Fact]
        public void ChangeByAnotherSessionRaisesDataChanged()
        {
            var manager = new EvnolioConnectionManager(sdk);
            var connection = Link(key);
            manager.AddConnection(connection);
            manager.SDK.Get(connection);
            var changes = new List<DataChangedEventArgs>();
            manager.SDK.DataChanged += (sender, e) => changes.Add(e);
            var other = TableOfAnotherSession();

            // One change by the other session raises exactly one event. It carries this
            // connection, is of type MODIFIED, and sets HasUpdates.
            other.Set(key.CellId, StreamUtils.GenerateStreamFromString("2"), null, false);

            var change = Assert.Single(changes);
            Assert.Same(connection, change.Connection);
            Assert.Equal(NotificationType.MODIFIED, change.Notification.Event.Type);
            Assert.True(connection.HasUpdates);

            // Deleting the key raises a DELETED event and clears HasAccess on the connection.
            other.DeleteCell(key.CellId);

            Assert.Contains(changes, e => e.Notification.Event.Type == NotificationType.DELETED);
            Assert.False(connection.HasAccess);
        }

        [Fact]
        public void RemovedConnectionIsUnsubscribed()
        {
            var manager = new EvnolioConnectionManager(sdk);
            var connection = Link(key);
            manager.AddConnection(connection);
            // Removing and then adding the same connection must leave one subscription. The single
            // change counted below would be two if removal kept the first subscription.
            manager.RemoveConnection(connection);
            manager.AddConnection(connection);
            var changes = 0;
            manager.SDK.DataChanged += (sender, e) => changes++;

            TableOfAnotherSession().Set(key.CellId, StreamUtils.GenerateStreamFromString("3"), null, false);

            Assert.Equal(1, changes);
        }

        [Fact]
        public void ReplacedConnectionKeepsOneSubscriptionPerProject()
        {
            var podium = sdk.CurrentUser.CreateNewProject("Podium");
            var podiumKey = podium.DataTable.Create(userMetadata: new ClientMetadata { Label = "Area" });
            Func<EvnolioConnection> podiumLink = () => new EvnolioConnection(ConnectionDirection.FromEvnolio) { ProjectId = podium.Id, CellId = podiumKey.CellId };
            var manager = new EvnolioConnectionManager(sdk);
            manager.AddConnection(Link(key));
            manager.AddConnection(Link(key));
            manager.AddConnection(podiumLink());
            var changes = 0;
            manager.SDK.DataChanged += (sender, e) => changes++;

            ((ObservableCollectionEx<EvnolioConnection>)manager.Connections)[0] = podiumLink();
            TableOfAnotherSession().Set(key.CellId, StreamUtils.GenerateStreamFromString("3"), null, false);
            Assert.Equal(1, changes);
            StoreFixture.Session().CurrentUser.UserProjects.Single(p => p.Id == podium.Id).DataTable
                .Set(podiumKey.CellId, StreamUtils.GenerateStreamFromString("4"), null, false);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void ClearedItemsNoLongerRaiseListItemChanged()
        {
            var connection = Link(key);
            // The handler is attached after the connection is in the list, so any event must come
            // through the list's hook on its items.
            var list = new ObservableCollectionEx<EvnolioConnection> { connection };
            var raised = 0;
            list.ListItemChanged += (sender, e) => raised++;

            // Clear must detach the list from its items: the label change afterwards raises
            // nothing.
            list.Clear();
            connection.CellLabel = "Width";

            Assert.Equal(0, raised);
        }

        [Fact]
        public void SavedConnectionsComeBackWithTheirAccess()
        {
            var manager = new EvnolioConnectionManager(sdk);
            var kept = Link(key);
            var gone = Link(project.DataTable.Create(userMetadata: new ClientMetadata { Label = "Width" }));
            manager.AddConnection(kept);
            manager.AddConnection(gone);
            manager.SDK.Set(kept, StreamUtils.GenerateStreamFromString("7"));
            // The data is saved while both keys exist. The key of "gone" is deleted only after
            // saving, so the restore has to find out on its own that it is gone.
            var saved = manager.SerializeConnectionsToBinaryArray<EvnolioConnection>();
            project.DataTable.DeleteCell(gone.CellId);

            var restored = new EvnolioConnectionManager(sdk);
            restored.RestoreConnectionsFromBinary<EvnolioConnection>(saved);

            var back = restored.Connections.ToList();
            // Restoring keeps the saved order and ids. HasAccess comes from the store at restore
            // time: true for the kept key, false for the deleted one.
            Assert.Equal(new[] { kept.Id, gone.Id }, back.Select(c => c.Id));
            Assert.Equal(new[] { "Height", "Width" }, back.Select(c => c.CellLabel));
            Assert.Equal(new[] { true, false }, back.Select(c => c.HasAccess));
            // The restored connection reads the "7" written before saving.
            Assert.Equal("7", restored.SDK.Get(back[0]));

            // Restoring again into the same manager lets the connections it had go first.
            restored.RestoreConnectionsFromBinary<EvnolioConnection>(saved);
            var changes = 0;
            restored.SDK.DataChanged += (sender, e) => changes++;
            TableOfAnotherSession().Set(kept.CellId, StreamUtils.GenerateStreamFromString("8"), null, false);
            // One event for one change shows that restoring again dropped the old connections'
            // subscriptions instead of adding a second one.
            Assert.Equal(1, changes);
        }

        [Serializable]
        public class HostConnection : EvnolioConnection
        {
            /// <summary>
            /// A host's subclass with fields of its own, to check that fields of a derived
            /// connection type survive saving.
            /// </summary>
            public HostConnection() : base(ConnectionDirection.ToEvnolio) { }
            public List<string> Layers;
            public object Tag;
        }

        [Fact]
        public void SavedDataRestoresOnlyConnectionsAndTheirFields()
        {
            var manager = new EvnolioConnectionManager(sdk);
            var connection = new HostConnection { ProjectId = project.Id, CellId = key.CellId, Layers = new List<string> { "Walls" } };
            manager.AddConnection(connection);
            var restored = new EvnolioConnectionManager(sdk);

            // A round trip through the binary data keeps the list field "Walls".
            restored.RestoreConnectionsFromBinary<HostConnection>(manager.SerializeConnectionsToBinaryArray<HostConnection>());
            Assert.Equal("Walls", restored.Connections.OfType<HostConnection>().Single().Layers.Single());

            // An ArrayList in Tag puts a type into the data that is not a connection or one of its
            // field types. The restore throws FatalCMException, and the manager keeps the one
            // connection it already had.
            connection.Tag = new System.Collections.ArrayList();
            Assert.Throws<Exceptions.FatalCMException>(() => restored.RestoreConnectionsFromBinary<HostConnection>(manager.SerializeConnectionsToBinaryArray<HostConnection>()));
            Assert.Single(restored.Connections);
        }

        [Fact]
        public void ReadFailsWithoutProjectKeyOrUserAndMarksNoAccess()
        {
            var manager = new EvnolioConnectionManager(sdk);
            var elsewhere = Link(key);
            // A project id that no project in the store has.
            elsewhere.ProjectId = "no-such-project";
            var connection = Link(key);

            // An unknown project throws ProjectNotFoundException from the connection manager's
            // exceptions and clears HasAccess.
            Assert.Throws<Exceptions.ProjectNotFoundException>(() => manager.SDK.Get(elsewhere));
            Assert.False(elsewhere.HasAccess);

            // With the project present but the key deleted, the read fails inside the SDK.
            project.DataTable.DeleteCell(key.CellId);
            // The SDK's own exception passes through unwrapped.
            Assert.Throws<EvnolioException>(() => manager.SDK.Get(connection));
            Assert.False(connection.HasAccess);

            // After Logout, a read fails as not logged in before any project or key is looked up.
            sdk.Logout();
            Assert.Throws<Exceptions.UserNotLoggedInException>(() => manager.SDK.Get(connection));
        }

        [Fact]
        public void StatusTellsWhenTheConnectionLastReceivedOrSent()
        {
            // One view model is reused for both directions, so each call to SetConnection has to
            // replace the label.
            var status = new NotificationControlViewModel();
            foreach (var direction in new[] { ConnectionDirection.FromEvnolio, ConnectionDirection.ToEvnolio })
            {
                var connection = Link(key);
                connection.Direction = direction;
                // A date of now gives a label that names the direction: received for FromEvnolio,
                // sent for ToEvnolio.
                connection.ConnectionLastUpdatedDate = DateTime.Now;
                status.SetConnection(connection);
                Assert.StartsWith(direction == ConnectionDirection.FromEvnolio ? "Last received from evnolio: " : "Last sent to evnolio: ",
                    status.LastSentReceiveLabelContent);
            }

            var old = Link(key);
            // A connection last updated two days ago gets the generic "Last updated " label, and
            // the notice is shown.
            old.ConnectionLastUpdatedDate = DateTime.Now.AddDays(-2);
            var oldStatus = new NotificationControlViewModel();
            oldStatus.SetConnection(old);
            Assert.StartsWith("Last updated ", oldStatus.LastSentReceiveLabelContent);
            Assert.True(oldStatus.LastSentReceiveNotifyVisible);
        }
    }
}
