/*
 * Connects the connection manager to the key picker on the same tab. Login state and the text,
 * user name and add-connection availability derived from it follow the EvnolioConnectionManager's
 * user and state events. Setting Direction puts the key manager into the matching mode. When a key
 * is then chosen, ConnectionAdded is raised with that direction and the key, and the tab switches
 * back to the connection manager with Direction cleared. IsCMVisible keeps the key manager's
 * IsVisible at the opposite value, so one of the two panels is shown at a time.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.UI.Controls.ConnectionManager;
using Evnolio.SDK.UI.Properties;
using JetBrains.Annotations;

namespace Evnolio.SDK.UI.Controls
{
    public class EvnolioTabViewModel : INotifyPropertyChanged
    {
        private ConnectionManagerViewModel connectionManagerViewModel;

        [NotNull]
        private KeyManagerViewModel keyManagerViewModel;

        private EvnolioConnectionManager evnolioConnectionManager;

        private bool isLoggedIn;

        private string loggedInText;

        private string userName;

        private bool isCMVisible;

        private ConnectionDirection? direction;

        /// <summary>
        /// Setting this also sets the key manager's visibility to the opposite value, unless the
        /// key manager has not been created yet.
        /// </summary>
        public bool IsCMVisible
        {
            get { return isCMVisible; }
            set
            {
                isCMVisible = value;

                if (this.keyManagerViewModel != null)
                {
                    this.keyManagerViewModel.IsVisible = !this.isCMVisible;
                }

                this.OnPropertyChanged(nameof(this.IsCMVisible));
            }
        }

        public bool IsLoggedIn
        {
            get { return this.isLoggedIn; }
            // When true, this reads the current user's names, so it is only set to true once a
            // current user exists. The constructor and ConnectionManagerOnUserChanged both derive
            // the value from a null check on the user. Dependent properties are re-announced
            // afterwards.
            set
            {
                this.isLoggedIn = value;
                this.LoggedInText = this.isLoggedIn ? Resources.LoggedInString : Resources.NotLoggedInString;
                this.UserName = this.isLoggedIn ? Utils.GetUserName(this.evnolioConnectionManager.CurrentUser.FirstName, this.evnolioConnectionManager.CurrentUser.LastName) : string.Empty;
                this.OnPropertyChanged(nameof(this.IsLoggedIn));
                this.OnPropertyChanged("IsAddButtonEnabled");
                this.OnPropertyChanged(nameof(this.IsAddConnectionButtonEnabled));
            }
        }

        public string LoggedInText
        {
            get { return this.loggedInText; }
            set
            {
                this.loggedInText = value;
                this.OnPropertyChanged(nameof(this.LoggedInText));
            }
        }

        public string UserName
        {
            get { return this.userName; }
            set
            {
                this.userName = value;
                this.OnPropertyChanged(nameof(this.UserName));
            }
        }

        [CanBeNull]
        public ConnectionDirection? Direction
        {
            [DebuggerStepThrough]
            get { return this.direction; }
            [DebuggerStepThrough]
            set
            {
                this.direction = value;
                // Null means no pending add, which is treated the same as any direction other than
                // ToEvnolio.
                this.keyManagerViewModel.IsToEvnolioMode = this.direction.HasValue && this.direction == ConnectionDirection.ToEvnolio;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event AddConnectionClickEventHandler ConnectionAdded;

        /// <summary>
        /// Returns false when logged out. Otherwise it returns false as soon as any connection is
        /// Accepted or Pending: a single pending connection disables the button, whatever the
        /// states of the others.
        /// </summary>
        public bool IsAddConnectionButtonEnabled
        {
            get
            {
                if (!this.IsLoggedIn)
                {
                    return false;
                }

                return !this.evnolioConnectionManager.ConnectionViewModels.Any(item => item.State == State.Accepted || item.State == State.Pending);
            }
        }

        public EvnolioConnectionManager ConnectionManager
        {
            get { return this.evnolioConnectionManager; }
        }

        public ConnectionManagerViewModel ConnectionManagerViewModel
        {
            get
            {
                return this.connectionManagerViewModel;
            }
        }

        public KeyManagerViewModel KeyManagerViewModel
        {
            get
            {
                return this.keyManagerViewModel;
            }
        }

        /// <summary>
        /// IsCMVisible is set before the key manager exists, so the null check in its setter skips
        /// the key manager. The connection manager is stored before IsLoggedIn is set, because that
        /// setter reads CurrentUser from it.
        /// </summary>
        public EvnolioTabViewModel(EvnolioConnectionManager connectionManager) : base()
        {
            this.IsCMVisible = true;
            this.evnolioConnectionManager = connectionManager;
            this.evnolioConnectionManager.OnUserChanged += this.ConnectionManagerOnUserChanged;
            this.evnolioConnectionManager.OnStateChanged += this.ConnectionManagerOnStateChanged;

            this.keyManagerViewModel = new KeyManagerViewModel(connectionManager.CurrentUser);
            this.keyManagerViewModel.SelectedKeyChanged += this.KeyManagerViewModelOnSelectedKeyChanged;
            this.connectionManagerViewModel = new ConnectionManagerViewModel(this.evnolioConnectionManager);
            this.IsLoggedIn = !(connectionManager.CurrentUser == null);
        }

        /// <summary>
        /// Key selections are ignored while no direction is pending. After the event, clearing
        /// Direction also turns off the key manager's ToEvnolio mode, and setting IsCMVisible hides
        /// the key picker again.
        /// </summary>
        private void KeyManagerViewModelOnSelectedKeyChanged(KeyManagerSelectedItemChangedEventArgs keyManagerSelectedItemChangedEventArgs)
        {
            if (this.Direction == null)
            {
                return;
            }

            if (this.ConnectionAdded != null)
            {
                this.ConnectionAdded(new AddConnectionEventArgs(this.Direction.Value, keyManagerSelectedItemChangedEventArgs));
            }

            this.IsCMVisible = true;
            this.Direction = null;
        }

        /// <summary>
        /// The new user, which may be null, is handed to the project selection before its list is
        /// rebuilt, so the list reflects that user.
        /// </summary>
        private void ConnectionManagerOnUserChanged(object sender, UpdateUserEventArgs e)
        {
            this.IsLoggedIn = !(e.User == null);
            this.keyManagerViewModel.ProjectSelectionViewModel.CurrentUser = e.User;
            this.keyManagerViewModel.ProjectSelectionViewModel.UpdateItemsControlList();
        }

        /// <summary>
        /// Connection states affect IsAddConnectionButtonEnabled, so every state change
        /// re-announces it.
        /// </summary>
        [DebuggerStepThrough]
        private void ConnectionManagerOnStateChanged(ConnectionChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.IsAddConnectionButtonEnabled));
        }

        [DebuggerStepThrough]
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
