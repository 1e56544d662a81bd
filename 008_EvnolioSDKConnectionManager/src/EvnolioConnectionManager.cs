using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Evnolio.SDK.Logger;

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
            this.SDK = new SDKManager(sdk, connections);
        }

        void sdk_OnUserLoginLogout()
        {
            this.SDK.RefreshConnections();

            if (ui != null)
                UpdateUserInfo();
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

        public byte[] SerializeConnectionsToBinaryArray<T>()
        {
            if (!connections.Any()) return null;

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

                formatter.Context = new StreamingContext(StreamingContextStates.All, optionalParameter);
                formatter.Binder = new DeserializationBinder();

                ms.Write(serializedData, 0, serializedData.Length);
                ms.Seek(0, SeekOrigin.Begin);
                T[] conns = (T[])formatter.Deserialize(ms);

                if (!conns.Any()) return;

                connections.Clear();

                List<Types.Project> userProjects = null;
                if (sdk.CurrentUser != null)
                {
                    userProjects = sdk.CurrentUser.UserProjects;
                }                

                foreach (EvnolioConnection evnolioCn in conns.OfType<EvnolioConnection>())
                {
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
                throw new Exceptions.FatalCMException(ex.Message);
            }
        }
    }
}
