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

        public event ClientDataChangedEventHandler ConnectionDataChanged = (param0, param1) => { };
        public event UpdateConnectionEventHandler ConnectionChanged = (param0, param1) => { };
        public event SelectedConnectionChangedEventHandler ConnectionSelected = (param0, param1) => { };
        public event RemoveConnectionEventHandler ConnectionDeleted = (param0, param1) => { };
        public event CreateConnectionEventHandler CreateConnection = (param0, param1) => { };

        internal ConnectionsUI(IEvnolioSDK sdk, ObservableCollectionEx<EvnolioConnection> connections)
        {
            this.sdk = sdk;
            this.connections = connections;
            InitConnectionsViewControl();
        }

        void InitConnectionsViewControl()
        {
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
            CreateConnection(this, new CreateConnectionEventArgs(e.Direction));
        }

        void ManagerControl_UpdateData(object arg1, EvnolioConnection arg2)
        {
            if (ConnectionDataChanged != null)
            {
                ConnectionDataChanged(this, new ClientDataChangedEventArgs(arg2, arg1));
            }
        }

        void ManagerControl_DeleteConnection(object arg1, RemoveConnectionEventArgs e)
        {
            if (!connections.Any(el => el.ProjectId == e.OldConnection.ProjectId))
            {
                var project = sdk.CurrentUser.UserProjects.FirstOrDefault(x => x.Id == e.OldConnection.ProjectId);
                if (project != null) project.DataTable.Unsubscribe();
            }

            if (ConnectionDeleted != null)
                ConnectionDeleted(this, new RemoveConnectionEventArgs(e.OldConnection));
        }

        void ManagerControl_EditConnection(object arg1, UpdateConnectionEventArgs e)
        {
            ConnectionChanged(arg1, e);
        }

        void ManagerControl_SelectedConnectionChanged(object sender, SelectConnectionEventArgs e)
        {
            if (ConnectionSelected != null)
                ConnectionSelected(this, new SelectConnectionEventArgs(e.SelectedConnection));
        }
    }
}
