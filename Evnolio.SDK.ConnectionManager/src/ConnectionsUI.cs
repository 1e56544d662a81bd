/*
 * Wraps a ConnectionsViewControl built over the shared connection collection and re-raises its
 * events as this class's own, so callers subscribe here rather than on the control. The
 * constructor stores the SDK and the collection, then builds the control, passing the current
 * user's full name, or an empty string when there is no user. Deleting a connection also
 * unsubscribes the project's data table when the collection holds no connection with that project
 * id, and then raises ConnectionDeleted.
 */
using Evnolio.SDK.ConnectionManager.UI;
using Evnolio.SDK.Logger;
using System.Linq;
using Evnolio.SDK.Types;

namespace Evnolio.SDK.ConnectionManager
{
    public class ConnectionsUI
    {
        private IEvnolioSDK sdk;
        private ConnectionsViewControl connectionsViewCtrl;
        private ObservableCollectionEx<EvnolioConnection> connections;

        public ConnectionsViewControl ConnectionsViewControl => connectionsViewCtrl;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised even when nobody has
        /// subscribed.
        /// </summary>
        public event ClientDataChangedEventHandler ConnectionDataChanged = (sender, e) => { };
        public event UpdateConnectionEventHandler ConnectionChanged = (sender, e) => { };
        public event SelectedConnectionChangedEventHandler ConnectionSelected = (sender, e) => { };
        public event RemoveConnectionEventHandler ConnectionDeleted = (sender, e) => { };
        public event CreateConnectionEventHandler CreateConnection = (sender, e) => { };

        internal ConnectionsUI(IEvnolioSDK sdk, ObservableCollectionEx<EvnolioConnection> connections)
        {
            this.sdk = sdk;
            this.connections = connections;
            InitConnectionsViewControl();
        }

        void InitConnectionsViewControl()
        {
            // The guard means the control is built, and its handlers attached, at most once per
            // instance.
            if (connectionsViewCtrl == null)
            {
                connectionsViewCtrl = new ConnectionsViewControl();
                var user = sdk.CurrentUser != null ? sdk.CurrentUser.FullName : string.Empty;
                connectionsViewCtrl.Init(connections, user, true);
                connectionsViewCtrl.UpdateData += ManagerControl_UpdateData;
                connectionsViewCtrl.DeleteConnection += ManagerControl_DeleteConnection;
                connectionsViewCtrl.EditConnection += ManagerControl_EditConnection;
                connectionsViewCtrl.SelectConnection += ManagerControl_SelectedConnectionChanged;
                connectionsViewCtrl.CreateConnection += connectionsViewCtrl_CreateConnection;
            }
        }

        public void HighlightConnection(EvnolioConnection connection)
        {
            connectionsViewCtrl.SelectConnectionGridItem(connection);
        }

        void connectionsViewCtrl_CreateConnection(object sender, CreateConnectionEventArgs e)
        {
            // The forwarded arguments carry only the direction, and this object replaces the
            // control as sender.
            CreateConnection(this, new CreateConnectionEventArgs(e.Direction));
        }

        void ManagerControl_UpdateData(object sender, EvnolioConnection connection)
        {
            if (ConnectionDataChanged != null)
            {
                ConnectionDataChanged(this, new ClientDataChangedEventArgs(connection, sender));
            }
        }

        void ManagerControl_DeleteConnection(object sender, RemoveConnectionEventArgs e)
        {
            // Matches on project id across the whole collection; a project's data table is
            // unsubscribed only when no listed connection still refers to that project.
            if (!connections.Any(el => el.ProjectId == e.OldConnection.ProjectId))
            {
                var project = sdk.CurrentUser.UserProjects.FirstOrDefault(x => x.Id == e.OldConnection.ProjectId);
                if (project != null) project.DataTable.Unsubscribe();
            }

            if (ConnectionDeleted != null)
                ConnectionDeleted(this, new RemoveConnectionEventArgs(e.OldConnection));
        }

        void ManagerControl_EditConnection(object sender, UpdateConnectionEventArgs e)
        {
            // Unlike the other handlers, this one passes the control's sender and arguments
            // through unchanged.
            ConnectionChanged(sender, e);
        }

        void ManagerControl_SelectedConnectionChanged(object sender, SelectConnectionEventArgs e)
        {
            if (ConnectionSelected != null)
                ConnectionSelected(this, new SelectConnectionEventArgs(e.SelectedConnection));
        }
    }
}
