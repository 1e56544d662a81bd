/*
 * Keeps the list of keys shown for whichever project is selected in the owned
 * ProjectSelectionViewModel. When that selection changes, it clears the list and stops listening
 * to the previously selected project's data table. It then loads the new project's cells, newest
 * modification first, into KeyViewModels through the project's dispatcher, and after that
 * subscribes to the table's notifications. From then on, table notifications add, remove or
 * relabel keys as cells change. AddNewKey creates a cell in the selected project, and
 * FireSelectedItemChanged reports a chosen key, together with the project id, to listeners of
 * SelectedKeyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Evnolio.Logger;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;
using Evnolio.SDK.UI.Properties;
using JetBrains.Annotations;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
    public class KeyManagerViewModel : INotifyPropertyChanged
    {
        private static readonly ILogger log = LogHelper.GetLogger("Evnolio.SDK.UI.KeyManagerViewModel");

        /// <summary>
        /// Handlers for SelectedKeyChanged; it is only invoked through FireSelectedItemChanged.
        /// </summary>
        private KeyManagerSelectedItemChangedEventHandler selectedKeyChanged;

        /// <summary>
        /// Id of the cell most recently made by AddNewKey; ClearKeys resets it to empty on every
        /// project change or reset.
        /// </summary>
        private string lastCreatedKeyId;

        private bool isLoggedIn;

        private bool isLoading;
        private bool isVisible;
        private bool isToEvnolioMode;

        private string loggedInText;

        private string userName;

        [NotNull]
        private ObservableCollection<KeyViewModel> keyViewModels;

        /// <summary>
        /// Ids of projects whose data tables this view model has subscribed to; the Contains check
        /// in LoadSelectedProject keeps each id in the list once.
        /// </summary>
        private List<string> subscribedProjectIds;

        private PropertyChangedEventHandler propertyChanged;

        internal event KeyManagerSelectedItemChangedEventHandler SelectedKeyChanged
        {
            [DebuggerStepThrough]
            add { this.selectedKeyChanged += value; }
            [DebuggerStepThrough]
            remove { this.selectedKeyChanged -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [DebuggerStepThrough]
            add { this.propertyChanged += value; }
            [DebuggerStepThrough]
            remove { this.propertyChanged -= value; }
        }

        public ObservableCollection<KeyViewModel> KeyViewModels
        {
            [DebuggerStepThrough]
            get
            {
                return this.keyViewModels;
            }
            set
            {
                this.keyViewModels = value;
                this.OnPropertyChanged(nameof(this.KeyViewModels));
            }
        }

        [NotNull]
        public ProjectSelectionViewModel ProjectSelectionViewModel { get; private set; }

        /// <summary>
        /// The mode is pushed to every existing key, and AddKeyToList passes it to each new key as
        /// it is created, so keys loaded later follow the current mode as well.
        /// </summary>
        public bool IsToEvnolioMode
        {
            [DebuggerStepThrough]
            get
            {
                return this.isToEvnolioMode;
            }

            [DebuggerStepThrough]
            set
            {
                // An unchanged value returns early, so the loop over the keys only runs on a real
                // change.
                if (this.isToEvnolioMode == value)
                {
                    return;
                }

                this.isToEvnolioMode = value;
                foreach (var model in this.KeyViewModels)
                {
                    model.IsToEvnolioMode = this.isToEvnolioMode;
                }
            }
        }

        /// <summary>
        /// Computed from the selection, so it has no field; SelectedProjectChanged raises its
        /// change after each load so bindings re-read it.
        /// </summary>
        public bool IsAddButtonEnabled
        {
            [DebuggerStepThrough]
            get { return this.SelectedProject != null; }
        }

        /// <summary>
        /// ClearKeys sets this to true when the list is emptied, and LoadSelectedProject sets it
        /// back to false once loading ends, even when no project is selected.
        /// </summary>
        public bool IsLoading
        {
            [DebuggerStepThrough]
            get { return this.isLoading; }
            [DebuggerStepThrough]
            set
            {
                this.isLoading = value;
                this.OnPropertyChanged(nameof(this.IsLoading));
            }
        }

        public bool IsVisible
        {
            [DebuggerStepThrough]
            get
            {
                return this.isVisible;
            }
            [DebuggerStepThrough]
            set
            {
                this.isVisible = value;
                this.OnPropertyChanged(nameof(this.IsVisible));
            }
        }

        [CanBeNull]
        public ProjectControl SelectedProject { get { return this.ProjectSelectionViewModel?.SelectedItem as ProjectControl; } }

        /// <summary>
        /// The handler is attached before the check below, so later selection changes reload the
        /// keys. A project that is already selected when the model is built is loaded at once by
        /// the direct call.
        /// </summary>
        public KeyManagerViewModel([NotNull] User user)
        {
            this.keyViewModels = new ObservableCollection<KeyViewModel>();

            this.ProjectSelectionViewModel = new ProjectSelectionViewModel(user);
            this.ProjectSelectionViewModel.ThemeColor = ThemeColor.Gray;
            this.ProjectSelectionViewModel.SelectedItemChanged += this.SelectedProjectChanged;
            this.subscribedProjectIds = new List<string>();
            if (this.SelectedProject != null)
            {
                this.SelectedProjectChanged();
            }
        }

        /// <summary>
        /// The order is clear, load, then announce the button state. A load failure is logged
        /// rather than thrown, so IsAddButtonEnabled is still re-announced afterwards.
        /// </summary>
        private async void SelectedProjectChanged()
        {
            this.ClearKeys();

            try
            {
                // StartNew with a Task result yields a nested task; it is unwrapped, so the keys are
                // loaded, and a failure to load them caught here, before the later steps run.
                await Task.Factory.StartNew<Task>(this.LoadSelectedProject).Unwrap();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            this.OnPropertyChanged(nameof(this.IsAddButtonEnabled));
        }

        /// <summary>
        /// Unsubscribing from the previous project first keeps notifications from an old table out
        /// of the current list. The create-new placeholder item has no table to unsubscribe from.
        /// Keys are loaded before the handler is attached, so the initial fill and the
        /// notifications do not interleave.
        /// </summary>
        private async Task LoadSelectedProject()
        {
            var tmpProject = this.ProjectSelectionViewModel.PreviouslySelectedItem as ProjectControl;
            if (tmpProject != null && !tmpProject.IsCreateNewItem)
            {
                tmpProject.Project.DataTable.OnNotification -= this.DataTableOnNotification;
            }

            var selectedProject = this.ProjectSelectionViewModel.SelectedItem as ProjectControl;
            if (selectedProject != null)
            {
                await this.UpdateKeys();

                this.SelectedProject.Project.DataTable.OnNotification += this.DataTableOnNotification;
                this.SelectedProject.Project.DataTable.Subscribe(NotificationType.All);
                if (!this.subscribedProjectIds.Contains(this.SelectedProject.Project.Id))
                {
                    this.subscribedProjectIds.Add(this.SelectedProject.Project.Id);
                }
            }

            this.IsLoading = false;
        }

        /// <summary>
        /// Keys are added one at a time, and each add is awaited before the next, so the list fills
        /// in the sorted order.
        /// </summary>
        private async Task UpdateKeys()
        {
            if (this.SelectedProject != null)
            {
                List<CellInfo> cells = this.SelectedProject.Project.DataTable.Cells;

                if (cells != null && cells.Count > 0)
                {
                    // Sort in last-modified order.
                    cells.Sort((x, y) => y.Metadata.Modify.GetDate().CompareTo(x.Metadata.Modify.GetDate()));

                    foreach (CellInfo cell in cells)
                    {
                        await this.AddKeyToList(cell);
                    }
                }
            }
        }

        /// <summary>
        /// The new cell gets empty content and client metadata built from keyName. Its id is only
        /// remembered here; nothing in this method adds it to KeyViewModels.
        /// </summary>
        public void AddNewKey(string keyName)
        {
            try
            {
                if (this.SelectedProject != null)
                {
                    var newCell = this.SelectedProject.Project.DataTable.CreateCell(string.Empty, new ClientMetadata(keyName));
                    if (newCell != null)
                    {
                        this.lastCreatedKeyId = newCell.CellId;
                    }
                }
            }
            catch (Exceptions.ConnectionFailureException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception)
            {
                // For any other failure, the message depends on the project: a read-only project
                // is named in the read-only message, otherwise the not-found message is shown. The
                // project list is refreshed in both cases.
                if (this.SelectedProject != null)
                {
                    MessageBox.Show(this.SelectedProject.IsReadOnly ? string.Format(Resources.MsgProjectReadonly, this.SelectedProject.Project.Name) : Resources.MsgProjectNotFound);
                }

                // try to update the list
                this.ProjectSelectionViewModel.UpdateItemsControlList();
            }
        }

        /// <summary>
        /// Raises the event only when a handler is attached, passing the chosen key and the
        /// selected project's id.
        /// </summary>
        internal void FireSelectedItemChanged([NotNull] KeyViewModel key)
        {
            if (this.selectedKeyChanged != null)
            {
                this.selectedKeyChanged(new KeyManagerSelectedItemChangedEventArgs(key, this.SelectedProject.Id));
            }
        }

        /// <summary>
        /// Empties the key list and reloads the project choices; the ProjectSelectionViewModel is
        /// not replaced.
        /// </summary>
        internal void Reset()
        {
            this.ClearKeys();
            if (this.ProjectSelectionViewModel != null)
            {
                this.ProjectSelectionViewModel.UpdateItemsControlList();
            }
        }

        private void ClearKeys()
        {
            this.lastCreatedKeyId = string.Empty;
            if (this.KeyViewModels == null)
            {
                return;
            }

            this.KeyViewModels.Clear();
            this.IsLoading = true;
        }

        /// <summary>
        /// The add is marshalled to the selected project's dispatcher and awaited, so callers on
        /// other threads continue only after the key is in the collection.
        /// </summary>
        private async Task AddKeyToList([NotNull] CellInfo cell)
        {
            if (this.SelectedProject != null)
            {
                // A key is read-only when the whole project is read-only or the cell itself is
                // locked; a cell without client metadata is not locked.
                var isReadOnly = this.SelectedProject.Project.IsReadOnly || (cell.ClientMetadata != null && cell.ClientMetadata.Locked);
                var viewModel = new KeyViewModel(cell, isReadOnly, isToEvnolioMode);
                await this.SelectedProject.Dispatcher.BeginInvoke(new Action(() => this.KeyViewModels.Add(viewModel)));
            }
        }

        /// <summary>
        /// Add events carry a new cell, which goes through AddKeyToList on the dispatcher. All
        /// other events are matched to existing keys by CellId.
        /// </summary>
        private void DataTableOnNotification(object sender, NotificationEventArgs notificationEventArgs)
        {
            if (notificationEventArgs.Notification.CellEvent.Type == NotificationType.Add)
            {
                var newCell = notificationEventArgs.Notification.CellInfo;
                this.SelectedProject.Dispatcher.Invoke(() => this.AddKeyToList(newCell));
                return;
            }

            // The snapshot is enumerated instead of the live collection, because Remove below
            // changes keyViewModels during the loop.
            var keys = this.keyViewModels.ToArray();
            var items = keys.Where(el => el.CellId == notificationEventArgs.Notification.CellInfo.CellId);
            foreach (var key in items)
            {
                switch (notificationEventArgs.Notification.CellEvent.Type)
                {
                    case NotificationType.Remove:
                        this.SelectedProject.Dispatcher.Invoke(() => this.keyViewModels.Remove(key));
                        break;
                    case NotificationType.Update:
                        // Update the label if there is metadata.
                        if (notificationEventArgs.Notification.CellInfo.ClientMetadata != null)
                        {
                            key.CellLabel = notificationEventArgs.Notification.CellInfo.ClientMetadata.Label;
                            // This uses the same read-only rule as AddKeyToList. When an update
                            // has no client metadata, the key keeps its previous label and
                            // read-only state.
                            key.IsReadOnly = this.SelectedProject.Project.IsReadOnly || notificationEventArgs.Notification.CellInfo.ClientMetadata.Locked;
                        }

                        break;
                }
            }
        }

        [DebuggerStepThrough]
        private void OnPropertyChanged(string propertyName)
        {
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
