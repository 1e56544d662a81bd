/*
 * Base view model for an editable, filterable combobox of ComboboxItem entries that can end with a
 * create-new entry. It tracks two selections. SelectedItem closes the drop-down, remembers the
 * previous value, and then either calls the abstract CreateNewItem for the create-new entry or
 * raises SelectedItemChanged. SelectedComboboxItem is the item the combobox itself shows.
 * Validation goes through IDataErrorInfo to the optional ValidateComboBox delegate, and subclasses
 * fill SourceItems and set CreateNewControl and the texts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Evnolio.SDK.Logger;
using Margin = System.Windows.Thickness;

namespace Evnolio.SDK.ConnectionManager.UI
{

    public abstract class SelectionControlViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Always empty; errors for each property come from the indexer.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// The binding passes the property name. Without a ValidateComboBox delegate every property
        /// counts as valid, because an empty string means no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (ValidateComboBox != null)
                    return ValidateComboBox(columnName);

                return string.Empty;
            }
        }
        #region Variables
        private string cBoxText = string.Empty;
        private string watermarkText = string.Empty;
        private ObservableCollection<ComboboxItem> items;
        private ComboboxItem selectedItem;
        private bool isCBoxDropDownOpen;
        private ComboboxItem selectedComboboxItem;
        private bool isCBoxLabelVisible = true;
        private bool isCBoxEnabled = true;
        private bool applyFilter = true;
        private string cBoxLabelContent = string.Empty;
        private string createNewItemText = string.Empty;

        /// <summary>
        /// Default margin: 0 on the left, 12 on top, 11 on the right and 0 at the bottom.
        /// </summary>
        private Margin comboboxMargin = new Margin(0, 12, 11, 0);
        #endregion

        #region Constructor

        protected SelectionControlViewModel()
        {
            Log = new EvnolioLogger("SDK|SelectionViewModel");
            items = new ObservableCollection<ComboboxItem>();
        }
        #endregion

        #region Actions

        /// <summary>
        /// These are public fields, not events, so assigning one replaces the earlier handler and
        /// each has at most one listener.
        /// </summary>
        public Action SelectedItemChanged;
        public Func<string, string> ValidateComboBox;


        #endregion

        protected EvnolioLogger Log;

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        public ObservableCollection<ComboboxItem> SourceItems
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("SourceItems");
            }
        }
        public ComboboxItem SelectedComboboxItem
        {
            get { return selectedComboboxItem; }
            // Setting null also clears SelectedItem, whose setter closes the drop-down and raises
            // SelectedItemChanged; setting a non-null item does not change SelectedItem.
            set
            {
                if (selectedComboboxItem == value)
                    return;

                selectedComboboxItem = value;
                if (selectedComboboxItem == null && SelectedItem != selectedComboboxItem)
                    SelectedItem = null;
                OnPropertyChanged("SelectedComboboxItem");
            }
        }

        public ComboboxItem CreateNewControl { get; set; }

        /// <summary>
        /// Recorded before every change, including a change to the create-new entry.
        /// </summary>
        public ComboboxItem PreviouslySelectedItem { get; private set; }

        public ComboboxItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // The drop-down closes even when the same item is chosen again.
                IsCBoxDropDownOpen = false;
                if (selectedItem == value)
                    return;

                PreviouslySelectedItem = selectedItem;

                selectedItem = value;
                // For the create-new entry, selectedItem holds that entry while CreateNewItem
                // runs, and neither SelectedItemChanged nor PropertyChanged is raised. The
                // subclass then selects a real item or resets, as ProjectSelectionViewModel does.
                if (value != null && value.IsCreateNewItem)
                {
                    this.CreateNewItem(value.ItemName);
                    return;
                }

                // Handlers run before PropertyChanged, so they see the new value before bound
                // views are updated.
                if (SelectedItemChanged != null)
                    SelectedItemChanged();

                OnPropertyChanged("SelectedItem");
            }
        }

        public string CBoxText
        {
            get
            {
                return cBoxText;
            }
            set
            {
                cBoxText = value;
                OnPropertyChanged("CBoxText");
            }
        }

        public string WatermarkText
        {
            get
            {
                return watermarkText;
            }
            set
            {
                watermarkText = value;
                OnPropertyChanged("WatermarkText");
            }
        }

        public bool IsCBoxDropDownOpen
        {
            get
            {
                return isCBoxDropDownOpen;
            }
            set
            {
                isCBoxDropDownOpen = value;
                OnPropertyChanged("IsCBoxDropDownOpen");
            }
        }

        public bool IsCBoxEnabled
        {
            get { return isCBoxEnabled; }
            set
            {
                isCBoxEnabled = value;
                OnPropertyChanged("IsCBoxEnabled");
            }
        }

        public string CBoxLabelContent
        {
            get
            {
                return cBoxLabelContent;
            }
            set
            {
                cBoxLabelContent = value;
                OnPropertyChanged("CBoxLabelContent");
            }
        }

        public string CreateNewItemText
        {
            get
            {
                return createNewItemText;
            }
            set
            {
                createNewItemText = value;
                OnPropertyChanged("CreateNewItemText");
            }
        }

        public bool IsCBoxLabelVisible
        {
            get
            {
                return isCBoxLabelVisible;
            }
            set
            {
                isCBoxLabelVisible = value;
                OnPropertyChanged("IsCBoxLabelVisible");
            }
        }
        public bool ApplyFilter
        {
            get { return applyFilter; }
            set
            {
                applyFilter = value;
                OnPropertyChanged("ApplyFilter");
            }
        }
        public Margin ComboboxMargin
        {
            get { return comboboxMargin; }
            set
            {
                comboboxMargin = value;
                OnPropertyChanged("ComboboxMargin");
            }
        }
        #endregion

        public abstract void CreateNewItem(string itemName);

        /// <summary>
        /// Clearing SelectedItem first means that the later null on SelectedComboboxItem finds
        /// SelectedItem already null and does not set it a second time.
        /// </summary>
        public void ResetSelectedValue()
        {
            if (CreateNewControl != null)
                CreateNewControl.Hide();

            SelectedItem = null;
            SelectedComboboxItem = null;
            CBoxText = string.Empty;
        }

        /// <summary>
        /// Leaves the selection untouched, so SelectedItem can still hold an entry that has just
        /// been removed.
        /// </summary>
        public void ClearCBox()
        {
            if (SourceItems == null)
                return;

            SourceItems.Clear();
            CBoxText = string.Empty;
            if (CreateNewControl != null)
                CreateNewControl.Hide();
        }

        /// <summary>
        /// An empty id or an id with no match leaves the selection as it is. With duplicate ids the
        /// first match wins, and both selections are set so that the combobox display follows.
        /// </summary>
        public void SelectItemById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
                return;

            ComboboxItem item = SourceItems.FirstOrDefault(x => x.Id == Id);

            if (item != null)
            {
                SelectedItem = item;
                SelectedComboboxItem = item;
            }
        }
    }
}
