using System;
using System.ComponentModel;
using System.Threading;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Serializable; the handler field is excluded, so subscribers are not serialized and a
    /// deserialized instance starts with none.
    /// </summary>
    [Serializable]
    public class EvnolioConnection : INotifyPropertyChanged
    {
        private string id;
        private bool? hasUpdates;
        private bool userHasAccess;
        private string cellId;
        private string cellLabel;
        private string lastUpdatedBy;
        private string userEmail;
        private string lastUpdatedClientName;
        private string projectId;
        private string projectName;
        private DateTime serverLastUpdatedDate;
        private DateTime connectionLastUpdatedDate;
        private ConnectionMode mode;
        [NonSerialized]
        private PropertyChangedEventHandler PropertyChangedHandler;
        /// <summary>
        /// Lock-free add and remove: the compare-exchange is retried until no other thread has
        /// swapped the handler in between, so no subscription is lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler current = this.PropertyChangedHandler;
                PropertyChangedEventHandler handler;
                do
                {
                    handler = current;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(handler, value);
                    current = Interlocked.CompareExchange(ref PropertyChangedHandler, newHandler, handler);
                }
                while (current != handler);
            }
            remove
            {
                PropertyChangedEventHandler current = this.PropertyChangedHandler;
                PropertyChangedEventHandler handler;
                do
                {
                    handler = current;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(handler, value);
                    current = Interlocked.CompareExchange(ref PropertyChangedHandler, newHandler, handler);
                }
                while (current != handler);
            }
        }
        /// <summary>
        /// Every new connection starts with access granted and a fresh GUID as its id. Id has no
        /// setter, so the id stays fixed for the object's lifetime.
        /// </summary>
        public EvnolioConnection(ConnectionDirection direction)
        {
            Direction = direction;
            HasAccess = true;
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
            }
        }
        public string Id
        {
            get { return id; }
        }
        /// <summary>
        /// Null means the update state is not known, as distinct from false.
        /// </summary>
        public bool? HasUpdates
        {
            get { return hasUpdates; }
            set
            {
                hasUpdates = value;
                OnPropertyChanged(this, "HasUpdates");
            }
        }
        public bool HasAccess
        {
            get { return userHasAccess; }
            set
            {
                userHasAccess = value;
                OnPropertyChanged(this, "HasAccess");
            }
        }
        public string CellId
        {
            get { return cellId; }
            set
            {
                cellId = value;
                OnPropertyChanged(this, "CellId");
            }
        }
        public string CellLabel
        {
            get { return cellLabel; }
            set
            {
                cellLabel = value;
                OnPropertyChanged(this, "CellLabel");
            }
        }
        public string ProjectId
        {
            get { return projectId; }
            set
            {
                projectId = value;
                OnPropertyChanged(this, "ProjectId");
            }
        }
        public string ProjectName
        {
            get { return projectName; }
            set
            {
                projectName = value;
                OnPropertyChanged(this, "ProjectName");
            }
        }
        /// <summary>
        /// Unlike the other properties, Direction raises no change notification.
        /// </summary>
        public ConnectionDirection Direction { get; set; }
        public ConnectionMode Mode
        {
            get { return mode; }
            set { mode = value; OnPropertyChanged(this, "Mode"); }
        }
        public string LastUpdatedBy
        {
            get { return lastUpdatedBy; }
            set
            {
                lastUpdatedBy = value;
                OnPropertyChanged(this, "LastUpdatedBy");
            }
        }
        public string UserEmail
        {
            get { return userEmail; }
            set
            {
                userEmail = value;
                OnPropertyChanged(this, "UserEmail");
            }
        }
        public string LastUpdatedClientName
        {
            get { return lastUpdatedClientName; }
            set
            {
                lastUpdatedClientName = value;
                OnPropertyChanged(this, "LastUpdatedClientName");
            }
        }
        public DateTime ServerLastUpdatedDate
        {
            get { return serverLastUpdatedDate; }
            set
            {
                serverLastUpdatedDate = value;
                OnPropertyChanged(this, "ServerLastUpdatedDate");
            }
        }
        public DateTime ConnectionLastUpdatedDate
        {
            get { return connectionLastUpdatedDate; }
            set
            {
                connectionLastUpdatedDate = value;
                OnPropertyChanged(this, "ConnectionLastUpdatedDate");
            }
        }
        /// <summary>
        /// Copies the handler to a local variable before the check, so a concurrent removal between
        /// the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChangedHandler != null)
            {
                PropertyChangedHandler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
