using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Evnolio.SDK.Logger;
using Evnolio.SDK.Types;

namespace Evnolio.SDK.ConnectionManager
{
    public class EvnolioConnectionManager
    {
        private IEvnolioSDK sdk;

        private ObservableCollectionEx<EvnolioConnection> connections;

        public IEnumerable<EvnolioConnection> Connections
        {
            get
            {
                return connections;
            }

            private set
            {
                if (value == null) return;

                connections = value as ObservableCollectionEx<EvnolioConnection>;
            }
        }

        private ConnectionsUI ui;
        /// <summary>
        /// Made on first use, so a host that never shows the grid runs without WPF.
        /// </summary>
        public ConnectionsUI UI { get { return ui ?? (ui = new ConnectionsUI(sdk, connections)); } }
        public SDKManager SDK { get; private set; }

        /// <summary>
        /// The signed-in user; null when none is.
        /// </summary>
        public User CurrentUser { get { return sdk.CurrentUser; } }

        /// <summary>
        /// The connections as rows of the SDK UI library's connection list, kept in step with Connections.
        /// </summary>
        public ObservableCollection<EvnolioConnectionViewModel> ConnectionViewModels { get; private set; }

        /// <summary>
        /// Set by a CAD host: its rows then offer the CAD choices (mode, selection type, layer).
        /// </summary>
        public bool IsCad { get; set; }

        /// <summary>
        /// Raised after a sign-in or sign-out, with the user signed in now.
        /// </summary>
        public event EventHandler<UpdateUserEventArgs> OnUserChanged;

        /// <summary>
        /// Raised when the State of a row changed.
        /// </summary>
        public event Action<ConnectionChangedEventArgs> OnStateChanged;

        /// <summary>
        /// Raised by a row's send/receive command: the host sends the connection's data with SDK.Set, or
        /// receives it with SDK.Get.
        /// </summary>
        public event SendReceiveEventHandler SendReceive;

        IEvnolioLogger log = LogHelper.GetLogger("SDK|CM|EvnolioConnectionManager");

        public EvnolioConnectionManager(IEvnolioSDK sdk)
        {
            this.sdk = sdk;
            if (sdk != null)
            {
                sdk.OnUserLogin += sdk_OnUserLoginLogout;
                sdk.OnUserLogout += sdk_OnUserLoginLogout;

            }
            connections = new ObservableCollectionEx<EvnolioConnection>();
            ConnectionViewModels = new ObservableCollection<EvnolioConnectionViewModel>();
            // ConnectionViewModels must exist before this subscription, since the handler fills
            // it.
            connections.CollectionChanged += Connections_CollectionChanged;
            // The handler is attached before SDKManager gets the collection, so any connection
            // added through it gets a row too.
            this.SDK = new SDKManager(sdk, connections);
        }

        void sdk_OnUserLoginLogout()
        {
            // The connections are refreshed before the grid and the OnUserChanged handlers hear of
            // the change.
            this.SDK.RefreshConnections();

            // Only a grid that already exists is updated; reading UI here would create one.
            if (ui != null)
                UpdateUserInfo();

            if (OnUserChanged != null)
                OnUserChanged(this, new UpdateUserEventArgs(sdk.CurrentUser));
        }

        /// <summary>
        /// A row for each connection added, none for those removed.
        /// </summary>
        void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset carries no items, so every row goes. Clear() on the collection raises one.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                ConnectionViewModels.Clear();
            // Each connection got its own row when added, so First finds one. If the same
            // connection was added twice, one of its two rows goes per removal.
            if (e.OldItems != null)
                foreach (EvnolioConnection connection in e.OldItems)
                    ConnectionViewModels.Remove(ConnectionViewModels.First(x => x.EvnolioConnection == connection));
            if (e.NewItems != null)
                foreach (EvnolioConnection connection in e.NewItems)
                    ConnectionViewModels.Add(new EvnolioConnectionViewModel(this, connection));
        }

        internal void RaiseStateChanged()
        {
            if (OnStateChanged != null)
                OnStateChanged(new ConnectionChangedEventArgs());
        }

        internal void RaiseSendReceive(EvnolioConnection connection)
        {
            if (SendReceive != null)
                SendReceive(this, new SendReceiveEventArgs(connection));
        }

        /// <summary>
        /// Apart from the handler, so that without the grid no call into WPF is compiled.
        /// </summary>
        void UpdateUserInfo()
        {
            var userName = sdk.CurrentUser != null ? sdk.CurrentUser.FullName : string.Empty;
            UI.ConnectionsViewControl.UpdateUserInfo(userName);
        }
        
        public void AddConnection(EvnolioConnection newConnection)
        {
            connections.Add(newConnection);
        }

        public void RemoveConnection(EvnolioConnection connection)
        {
            connections.Remove(connection);
        }

        /// <summary>
        /// Removes every connection, one by one, so that each is let go as RemoveConnection lets it go.
        /// </summary>
        public void Clear()
        {
            // A copy is walked, because each removal changes connections.
            foreach (var connection in connections.ToList())
                RemoveConnection(connection);
        }

        public byte[] SerializeConnectionsToBinaryArray<T>()
        {
            // No connections gives null, not bytes. Connections of which none is a T give an empty
            // serialized array.
            if (!connections.Any()) return null;

            // Only items of type T are written.
            var conns = connections.OfType<T>().ToArray();

            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, conns);
                return ms.ToArray();
            }
        }

        public void RestoreConnectionsFromBinary<T>(byte[] serializedData, object optionalParameter = null)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                BinaryFormatter formatter = new BinaryFormatter();

                // optionalParameter reaches deserialization callbacks as StreamingContext.Context.
                formatter.Context = new StreamingContext(StreamingContextStates.All, optionalParameter);
                formatter.Binder = new DeserializationBinder();

                // A null serializedData throws here and ends up as a FatalCMException.
                ms.Write(serializedData, 0, serializedData.Length);
                ms.Seek(0, SeekOrigin.Begin);
                // Data that is not an array of T fails this cast and is rethrown below.
                T[] conns = (T[])formatter.Deserialize(ms);

                // An empty array leaves the current connections in place.
                if (!conns.Any()) return;

                // Clearing comes only after the data was read, so bad data keeps the old
                // connections.
                Clear();

                List<Project> userProjects = null;
                if (sdk.CurrentUser != null)
                {
                    userProjects = sdk.CurrentUser.UserProjects;
                }                

                // Only the items that are EvnolioConnection are restored; other T items are
                // dropped.
                foreach (EvnolioConnection evnolioCn in conns.OfType<EvnolioConnection>())
                {
                    // HasAccess is true only when the signed-in user has the project and its table
                    // holds the connection's CellId. Every connection is added either way.
                    if (userProjects != null)
                    {
                        var project = userProjects.FirstOrDefault(x => x.Id == evnolioCn.ProjectId);
                        if (project != null)
                        {
                            var cells = project.DataTable.GetCells();
                            evnolioCn.HasAccess = cells != null && cells.Any(x => x.CellId == evnolioCn.CellId);
                        }
                        else
                        {
                            evnolioCn.HasAccess = false;
                        }
                    }
                    else
                    {
                        evnolioCn.HasAccess = false;
                    }
                    connections.Add(evnolioCn);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // The exception is logged in full; only its message goes on.
                throw new Exceptions.FatalCMException(ex.Message);
            }
        }
    }
}
