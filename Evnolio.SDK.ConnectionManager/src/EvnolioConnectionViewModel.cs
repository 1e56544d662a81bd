using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// A connection as a row of the SDK UI library's connection list: the connection's direction and mode, the
    /// row's state and the host selection it links. Made by EvnolioConnectionManager.ConnectionViewModels.
    /// </summary>
    public class EvnolioConnectionViewModel : INotifyPropertyChanged
    {
        private readonly EvnolioConnectionManager manager;
        private bool isConnectionSelected;
        private State state;
        private string selectionLabel;
        private string errorText;

        internal EvnolioConnectionViewModel(EvnolioConnectionManager manager, EvnolioConnection connection)
        {
            this.manager = manager;
            EvnolioConnection = connection;
            SendReceiveCommand = new RelayCommand(parameter => manager.RaiseSendReceive(connection));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoked by the host when its selection changed (after it set SelectionLabel): the row shows the label.
        /// </summary>
        public Action SelectionInHostChanged;

        /// <summary>
        /// Invoked when the user typed another SelectionLabel: the host selects what it names, and sets State
        /// back when the edit (EditConnectionDetails) is over.
        /// </summary>
        public Action SelectionManuallyChanged;

        public EvnolioConnection EvnolioConnection { get; private set; }

        public string Id { get { return EvnolioConnection.Id; } }

        public bool IsCad { get { return manager.IsCad; } }

        public ConnectionDirection Direction
        {
            get { return EvnolioConnection.Direction; }
            set
            {
                EvnolioConnection.Direction = value;
                OnPropertyChanged("Direction");
            }
        }

        public ConnectionMode Mode
        {
            get { return EvnolioConnection.Mode; }
            set
            {
                EvnolioConnection.Mode = value;
                OnPropertyChanged("Mode");
            }
        }

        public bool IsConnectionSelected
        {
            get { return isConnectionSelected; }
            set
            {
                isConnectionSelected = value;
                OnPropertyChanged("IsConnectionSelected");
            }
        }

        /// <summary>
        /// A change raises the manager's OnStateChanged.
        /// </summary>
        public State State
        {
            get { return state; }
            set
            {
                if (state == value) return;
                state = value;
                OnPropertyChanged("State");
                manager.RaiseStateChanged();
            }
        }

        /// <summary>
        /// The name of the host selection that the connection sends or receives.
        /// </summary>
        public string SelectionLabel
        {
            get { return selectionLabel; }
            set
            {
                selectionLabel = value;
                OnPropertyChanged("SelectionLabel");
            }
        }

        /// <summary>
        /// The host's message for the last failed send or receive; empty when there is none.
        /// </summary>
        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Null until chosen; the list then picks Data when IsDataSelected, else KonstruktiveBeschreibung.
        /// </summary>
        public SelectionType? SelectionType { get; set; }

        public string SelectedLayerId { get; set; }

        public string SelectedLayerName { get; set; }

        /// <summary>
        /// Set by the host: whether its selection holds data.
        /// </summary>
        public bool IsDataSelected { get; set; }

        /// <summary>
        /// Raises the manager's SendReceive with this connection.
        /// </summary>
        public ICommand SendReceiveCommand { get; private set; }

        /// <summary>
        /// Removes the connection from the manager, and so this row from the list.
        /// </summary>
        public void FireRequestToDelete()
        {
            manager.RemoveConnection(EvnolioConnection);
        }

        public void FireSelectionManuallyChanged()
        {
            if (SelectionManuallyChanged != null)
                SelectionManuallyChanged();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
