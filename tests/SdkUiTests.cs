/*
 * Two groups of tests. SdkUiTests checks static helpers of the UI Utils class, and how
 * ErrorDialogViewModel groups errors, without any store. SdkUiConnectionListTests builds a
 * connection manager on a second session of the store's user and wraps it in a
 * ConnectionManagerViewModel. It then checks that the view model's rows follow the manager's
 * changes, and that row actions reach the manager. xunit makes a new class instance for each test,
 * so each test starts with a fresh manager and list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evnolio.SDK;
using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.UI;
using Evnolio.SDK.UI.Controls.ConnectionManager;
using Evnolio.SDK.UI.Properties;
using Utils = Evnolio.SDK.UI.Utils;
using Xunit;

namespace Evnolio.Tests
{
    /// <summary>
    /// The SDK UI library's rules that need no window. Its key and project pickers (KeyManagerViewModel,
    /// ProjectSelectionViewModel, EvnolioTabViewModel) hold WPF items, which Mono cannot load.
    /// </summary>
    public class SdkUiTests
    {
        [Fact]
        public void NameIsReadBackFromTheCreateNewEntry()
        {
            // Text from the first quote mark to the last is returned, so the quotes inside the
            // name survive.
            Assert.Equal("Tower \"A\"", Utils.GetTextInQuotes(string.Format(Resources.CREATE_NEW_PROJECT, "Tower \"A\"")));
            // With only one quote mark there is no closing quote, and an empty string comes back.
            Assert.Equal(string.Empty, Utils.GetTextInQuotes("Create \"new project"));
        }

        [Fact]
        public void UniqueNameCountsUpFromTheName()
        {
            var names = new[] { "Layer", "Wall", "Layer (1)" };
            // "Layer" and "Layer (1)" are both taken, so counting moves on to "Layer (2)". A free
            // name such as "Roof" comes back unchanged.
            Assert.Equal("Layer (2)", Utils.GetUniqueName(names, "Layer"));
            Assert.Equal("Roof", Utils.GetUniqueName(names, "Roof"));
        }

        [Fact]
        public void EnumValueIsFoundByItsDescriptionOnly()
        {
            Assert.Equal(SelectionType.KonstruktiveBeschreibung, Utils.GetValueFromDescription<SelectionType>("Konstruktive Beschreibung"));
            // Lookup matches the description text with its space. The bare member name is not
            // accepted and throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Utils.GetValueFromDescription<SelectionType>("KonstruktiveBeschreibung"));
        }

        [Fact]
        public void ErrorsAreGroupedByTypeUnderItsDescription()
        {
            // EntityId is the position in the list (0, 1, 2), so the ids show which errors went
            // into which group.
            var errors = new[] { ErrorType.UnsupportedValue, ErrorType.DeserializationError, ErrorType.UnsupportedValue }
                .Select((type, i) => new ErrorViewModel(new Error { EntityId = i.ToString(), ErrorType = type })).ToList();

            var groups = new ErrorDialogViewModel(errors, true, ConnectionDirection.Write).ErrorGroupViewModels;

            // The two UnsupportedValue errors share one group, named by its description. Here the
            // groups come out in the order their types first appear.
            Assert.Equal(new[] { "Unsupported values", "Deserialization errors" }, groups.Select(g => g.GroupName));
            Assert.Equal(new[] { "0", "2" }, groups[0].ErrorViewModels.Select(e => e.EntityId));
        }
    }

    /// <summary>
    /// The connection list of the SDK UI library on a connection manager, against the store.
    /// </summary>
    [Collection("Store")]
    public class SdkUiConnectionListTests
    {
        private readonly EvnolioConnectionManager manager;
        private readonly ConnectionManagerViewModel list;

        public SdkUiConnectionListTests(StoreFixture store)
        {
            // Taking the fixture makes xunit build the store, and set its environment variable,
            // before Session signs in a separate SDK session.
            manager = new EvnolioConnectionManager(StoreFixture.Session());
            list = new ConnectionManagerViewModel(manager);
        }

        [Fact]
        public void ListFollowsTheManagersConnections()
        {
            var first = new EvnolioConnection(ConnectionDirection.Read);
            var second = new EvnolioConnection(ConnectionDirection.Write);
            manager.AddConnection(first);
            manager.AddConnection(second);
            manager.RemoveConnection(first);
            // After two adds and one remove, exactly one row is left, and it holds the second
            // connection.
            Assert.Equal(new[] { second.Id }, list.ConnectionViewModels.Select(row => row.Id));

            manager.RestoreConnectionsFromBinary<EvnolioConnection>(manager.SerializeConnectionsToBinaryArray<EvnolioConnection>());
            // Restoring from the manager's own binary copy leaves one connection. The single row
            // is bound to that exact instance, not to the one added earlier.
            Assert.Same(manager.Connections.Single(), Assert.Single(list.ConnectionViewModels).EvnolioConnection);

            manager.Clear();
            Assert.Empty(list.ConnectionViewModels);
        }

        [Fact]
        public void RowsSendReceiveStateAndDeleteReachTheManager()
        {
            var connection = new EvnolioConnection(ConnectionDirection.Read);
            manager.AddConnection(connection);
            var row = list.ConnectionViewModels.Single();
            var sent = new List<EvnolioConnection>();
            var states = 0;
            // The handler records the connection only while RelayCommand.IsCommandRunning is true,
            // and null otherwise. This shows the event fires while the command is marked as
            // running.
            manager.SendReceive += (sender, e) => sent.Add(RelayCommand.IsCommandRunning ? e.Connection : null);
            manager.OnStateChanged += e => states++;

            row.SendReceiveCommand.Execute(null);
            row.State = State.Online;
            // The second assignment of the same state raises no further state change, so the count
            // below is 1.
            row.State = State.Online;
            // A delete request from the row removes the connection from the manager, and so also
            // from the list.
            row.FireRequestToDelete();

            Assert.Equal(new[] { connection }, sent);
            Assert.False(RelayCommand.IsCommandRunning);
            Assert.Equal(1, states);
            Assert.Empty(manager.Connections);
            Assert.Empty(list.ConnectionViewModels);
        }
    }
}
