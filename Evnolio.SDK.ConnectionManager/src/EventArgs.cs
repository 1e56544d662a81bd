using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;

using System;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Raised with a service notification for a connection whose data changed.
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
        public EvnolioConnection Connection { get; private set; }
        public Notification Notification { get; private set; }
        public DataChangedEventArgs(EvnolioConnection connection, Notification notification)
        {
            Connection = connection;
            Notification = notification;
        }
    }
    public class GetUpdatedDataEventArgs : EventArgs
    {
        public EvnolioConnection Connection { get; private set; }
        public GetUpdatedDataEventArgs(EvnolioConnection connection)
        {
            Connection = connection;
        }
    }
    /// <summary>
    /// Carries the connection being removed, as it was before removal.
    /// </summary>
    public class RemoveConnectionEventArgs : EventArgs
    {
        public EvnolioConnection OldConnection { get; private set; }
        public RemoveConnectionEventArgs(EvnolioConnection oldConnection)
        {
            OldConnection = oldConnection;
        }
    }
    /// <summary>
    /// Only the direction is known when creation starts; the connection itself does not exist yet.
    /// </summary>
    public class CreateConnectionEventArgs : EventArgs
    {
        public ConnectionDirection Direction { get; private set; }
        public CreateConnectionEventArgs(ConnectionDirection direction)
        {
            Direction = direction;
        }
    }
    public class UpdateConnectionEventArgs : EventArgs
    {
        public EvnolioConnection Connection { get; private set; }
        public UpdateConnectionEventArgs(EvnolioConnection connection)
        {
            Connection = connection;
        }
    }
    public class SelectConnectionEventArgs : EventArgs
    {
        public EvnolioConnection SelectedConnection { get; private set; }
        public SelectConnectionEventArgs(EvnolioConnection connection)
        {
            SelectedConnection = connection;
        }
    }
    /// <summary>
    /// Carries the design application's changed data, typed as object, together with its
    /// connection.
    /// </summary>
    public class ClientDataChangedEventArgs : EventArgs
    {
        public EvnolioConnection Connection { get; private set; }
        public object Data { get; private set; }
        public ClientDataChangedEventArgs(EvnolioConnection connection, object data)
        {
            Connection = connection;
            Data = data;
        }
    }
    public class SendReceiveEventArgs : EventArgs
    {
        public EvnolioConnection Connection { get; private set; }
        public SendReceiveEventArgs(EvnolioConnection connection)
        {
            Connection = connection;
        }
    }
    /// <summary>
    /// Carries the user signed in after a sign-in or sign-out; null when none is.
    /// </summary>
    public class UpdateUserEventArgs : EventArgs
    {
        public User User { get; private set; }
        public UpdateUserEventArgs(User user)
        {
            User = user;
        }
    }
    /// <summary>
    /// Raised when the state of a row of the connection list changed.
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
    }
}
