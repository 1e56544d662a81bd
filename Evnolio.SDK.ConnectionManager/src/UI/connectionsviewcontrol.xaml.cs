/*
 * Hosts a tabbed grid of connections split by direction, shows only the rows of the selected tab
 * that also pass an optional custom predicate, and raises events for edit, update, create, delete
 * and selection. The owner does the actual work in its handlers for those events. Init must run
 * first: it attaches the shared collection, hooks both of its change events to the badge recount
 * for "From Evnolio" rows with updates, and applies the first filter. An update click shows a
 * progress bar and listens to SDKManager.Progress until the progress reaches 100 or the tab
 * changes. The login text is rebuilt on the UI thread whenever the user name changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Evnolio.SDK.ConnectionManager.Properties;
using Evnolio.SDK.Logger;

namespace Evnolio.SDK.ConnectionManager.UI
{
    /// <summary>
    /// Логика взаимодействия для ConnectionsViewControl.xaml
    /// </summary>
    public partial class ConnectionsViewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged is raised only for IsLogIn.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollectionEx<EvnolioConnection> pluginConnections;

        /// <summary>
        /// Selected item in EvnolioConnections Grid
        /// </summary>
        public EvnolioConnection SelectedConnection { get; set; }

        /// <summary>
        /// Each of these events starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<object, EvnolioConnection> UpdateData = delegate { };
        public event UpdateConnectionEventHandler EditConnection = delegate { };
        public event CreateConnectionEventHandler CreateConnection = delegate { };
        public event RemoveConnectionEventHandler DeleteConnection = delegate { };
        public event SelectedConnectionChangedEventHandler SelectConnection = delegate { };

        private Predicate<EvnolioConnection> customFilter;
        /// <summary>
        /// Setting the predicate re-applies the grid filter at once; null means the direction alone
        /// decides.
        /// </summary>
        public Predicate<EvnolioConnection> CustomFilter
        {
            get { return customFilter; }
            set
            {
                customFilter = value;
                ApplyDataFilters();
            }
        }

        /// <summary>
        /// Tracks the selected tab; the filter, the progress label and AddBtnClick read it.
        /// </summary>
        private ConnectionDirection direction;

        private bool isLoggedIn;
        public bool IsLogIn
        {
            get { return isLoggedIn; }
            set
            {
                isLoggedIn = value;
                OnPropertyChanged(this, "IsLogIn");
            }
        }

        public ConnectionsViewControl()
        {
            InitializeComponent();
        }

        public void Init(ObservableCollectionEx<EvnolioConnection> connections, string userName, bool applyBlockStyles = true)
        {
            pluginConnections = connections;
            // The first tab is "From Evnolio", so the filter starts on that direction to match it.
            direction = ConnectionDirection.FromEvnolio;
            // Item property changes and adds or removes go to the same handler. The badge is not
            // counted here, so it first shows once the collection raises one of these events.
            pluginConnections.ListItemChanged += Items_CollectionChanged;
            pluginConnections.CollectionChanged += Items_CollectionChanged;

            ConnectionsGrid.ItemsSource = pluginConnections;

            // With block styles, five grid columns are collapsed and the styles are looked up from
            // resources.
            if (applyBlockStyles)
            {
                ApplyBlockStyles();
            }

            ApplyDataFilters();
            UpdateUserInfo(userName);
        }

        public void UpdateUserInfo(string userName)
        {
            // IsLogIn is set on the calling thread, while the text changes run synchronously on
            // the UI thread through Dispatcher.Invoke.
            IsLogIn = !string.IsNullOrEmpty(userName);
            this.Dispatcher.Invoke(() =>
            {
                if (String.IsNullOrEmpty(userName))
                {
                    // Setting Text replaces any inlines left from a previous login, including the
                    // bold name.
                    LoggedUserInfoTxt.Text = Properties.Resources.NotLoggedInString;
                    return;
                }

                LoggedUserInfoTxt.Inlines.Clear();
                LoggedUserInfoTxt.Inlines.Add(Properties.Resources.LoggedInString);
                LoggedUserInfoTxt.Inlines.Add(" ");
                LoggedUserInfoTxt.Inlines.Add(new Run(userName) { FontWeight = FontWeights.Bold });
            });
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }
        public void Hide()
        {
            // Hidden keeps the control's layout space, unlike Collapsed.
            this.Visibility = Visibility.Hidden;
        }

        private void ApplyDataFilters()
        {
            // Returns without setting a filter while ConnectionsGrid is still null.
            if (ConnectionsGrid == null)
            {
                return;
            }

            // Assigning Filter makes the view test every row again, so direction and custom-filter
            // changes call this method again. Example: on the "To Evnolio" tab a FromEvnolio row
            // is hidden whatever customFilter says, and a ToEvnolio row shows only if customFilter
            // is null or returns true.
            ConnectionsGrid.Items.Filter = item =>
            {
                var connection = item as EvnolioConnection;

                if (connection == null)
                {
                    return false;
                }

                if (customFilter == null)
                {
                    return connection.Direction == direction;
                }

                return connection.Direction == direction && customFilter(connection);
            };
        }
        private void ApplyBlockStyles()
        {
            BlockCells.Visibility = Visibility.Visible;

            UpdateColumn.Visibility = Visibility.Collapsed;
            ProjectColumn.Visibility = Visibility.Collapsed;
            KeyColumn.Visibility = Visibility.Collapsed;
            EditColumn.Visibility = Visibility.Collapsed;
            this.ClientNameColumn.Visibility = Visibility.Collapsed;

            // FindResource throws when a key is not found, so each of these style keys must exist
            // in the reachable resources.
            this.Style = (Style)this.FindResource("ConnectionsControlStyle");
            this.ConnectionsTab.Style = (Style)this.FindResource("ConnectionsTabStyle");
            this.FromEvnolioTabItem.Style = (Style)this.FindResource("ConnectionsTabItemStyle");
            this.ToEvnolioTabItem.Style = (Style)this.FindResource("ConnectionsTabItemStyle");
            this.ConnectionsGrid.Style = (Style)this.FindResource("DataGridStyle");
            this.BottomGrid.Style = (Style)this.FindResource("BottomGridStyle");
        }

        /// <summary>
        /// Handles both item property changes and add/remove, and counts only "From Evnolio" rows with
        /// HasUpdates true for the tab badge.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Change events may come from another thread. The call re-enters this method
            // synchronously on the UI thread before it touches the tab item.
            if (!Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    Items_CollectionChanged(sender, e);
                });
                return;
            }

            // A null HasUpdates counts as no update. FromEvnolio rows with true, null and false
            // give a badge of 1, and ToEvnolio rows are never counted.
            var notificationCount = pluginConnections.Count(el =>
                el.Direction == ConnectionDirection.FromEvnolio &&
                (el.HasUpdates.HasValue && el.HasUpdates.Value));

            FromEvnolioTabItem.NotificationCount = notificationCount;
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's connection; any other value is ignored.
            var item = ((Button)sender).DataContext as EvnolioConnection;

            if (item != null)
            {
                this.EditConnection(this, new UpdateConnectionEventArgs(item));
            }

        }
        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = ((Button)sender).DataContext as EvnolioConnection;

            if (item != null)
            {
                // The progress is shown and the handler attached before UpdateData is raised, so
                // progress reported while the owner's handler runs is caught. HideProgress
                // detaches the handler again.
                ShowProgress();
                SDKManager.Progress.ProgressChanged += ProgressChanged;
                this.UpdateData(this, item);
            }
        }

        private void ProgressChanged(object o, int progress)
        {
            // BeginInvoke queues the update on the UI thread without blocking the reporter. The
            // label wording follows the tab that is selected when the queued update runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
             {
                 this.DataProgressBar.Value = progress;
                 this.UploadProgressLabel.Content = direction == ConnectionDirection.FromEvnolio ? string.Format(Properties.Resources.ReceiveDataLbl, progress) : string.Format(Properties.Resources.UploadDataLbl, progress);
                 // Only an exact 100 restores the user text and detaches this handler.
                 if (progress == 100)
                 {
                     HideProgress();
                 }
             }));
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = ((Button)sender).DataContext as EvnolioConnection;
            // The row is removed from the collection first, which triggers the badge recount. The
            // event is raised only for a row that was still present.
            if (pluginConnections.Contains(item))
            {
                pluginConnections.Remove(item);
                this.DeleteConnection(this, new RemoveConnectionEventArgs(item));
            }
        }

        private void AddBtnClick(object sender, RoutedEventArgs e)
        {
            // The new connection takes the direction of the selected tab.
            this.CreateConnection(this, new CreateConnectionEventArgs(direction));
        }


        private void ShowProgress()
        {
            // Resets the bar to 0 and hides the login text while the bar and label are shown.
            this.DataProgressBar.Value = 0;
            this.UploadProgressLabel.Content = this.direction == ConnectionDirection.FromEvnolio ? string.Format(Properties.Resources.ReceiveDataLbl, 0) : string.Format(Properties.Resources.UploadDataLbl, 0);
            this.LoggedUserInfoTxt.Visibility = Visibility.Hidden;
            this.DataProgressBar.Visibility = Visibility.Visible;
            this.UploadProgressLabel.Visibility = Visibility.Visible;
        }
        private void HideProgress()
        {
            this.LoggedUserInfoTxt.Visibility = Visibility.Visible;
            this.UploadProgressLabel.Visibility = Visibility.Hidden;
            this.DataProgressBar.Visibility = Visibility.Hidden;
            // Removing a handler that is not attached does nothing, so a tab change with no update
            // running can call this as well.
            SDKManager.Progress.ProgressChanged -= ProgressChanged;
        }

        private void ConnectionsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the DataGrid too; only an event from the TabControl
            // changes the direction, hides the progress and filters again.
            var tabConrol = e.Source as TabControl;

            if (tabConrol == null)
                return;

            // Any selected item other than FromEvnolioTabItem counts as "To Evnolio".
            direction = tabConrol.SelectedItem == FromEvnolioTabItem ? ConnectionDirection.FromEvnolio : ConnectionDirection.ToEvnolio;

            // Skipped while DataProgressBar is still null. Otherwise a tab switch hides any
            // running progress and stops listening to it.
            if (this.DataProgressBar != null)
            {
                HideProgress();
            }

            ApplyDataFilters();
        }

        private void ConnectionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                // Deselecting sets SelectedConnection to null without raising SelectConnection.
                SelectedConnection = dataGrid.SelectedItem as EvnolioConnection;

                if (SelectedConnection != null && SelectConnection != null)
                {
                    SelectConnection(this, new SelectConnectionEventArgs(SelectedConnection));
                }
            }
        }

        private void ConnectionsGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;

            if (dataGrid != null)
            {
                dataGrid.UnselectAllCells();
            }
        }

        internal void SelectConnectionGridItem(EvnolioConnection connection)
        {
            // The previous selection is cleared first, even when connection is null.
            this.ConnectionsGrid.UnselectAllCells();

            if (connection == null)
            {
                return;
            }

            // The tab is switched before the row is selected, so the row matches the direction of
            // the visible tab.
            if (connection.Direction == ConnectionDirection.FromEvnolio)
            {
                this.ConnectionsTab.SelectedItem = FromEvnolioTabItem;
            }
            else
            {
                this.ConnectionsTab.SelectedItem = ToEvnolioTabItem;
            }

            // The grid handler is detached while selecting. A selection made from code therefore
            // raises no SelectConnection and leaves SelectedConnection unchanged.
            this.ConnectionsGrid.SelectionChanged -= this.ConnectionsGrid_SelectionChanged;

            this.ConnectionsGrid.SelectedItem = connection;
            this.ConnectionsGrid.ScrollIntoView(this.ConnectionsGrid.SelectedItem);

            this.ConnectionsGrid.SelectionChanged += this.ConnectionsGrid_SelectionChanged;
        }



        protected void OnPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }


    }

}
