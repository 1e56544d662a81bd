/*
 * Base view model for the editable selection combo box. It holds the item list, the typed text,
 * two selection properties and display settings, and each setter raises PropertyChanged. Derived
 * classes fill SourceItems and implement CreateNewItem. The SelectedItem setter calls
 * CreateNewItem instead of notifying when the chosen item is flagged as a create-new item. Owners
 * assign the public delegate fields SelectedItemChanged, PreviewTextInput and ValidateComboBox;
 * IDataErrorInfo lookups go to ValidateComboBox.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Evnolio.SDK.Types;
using Evnolio.SDK.UI.Helpers;
using Margin = System.Windows.Thickness;

namespace Evnolio.SDK.UI.Controls
{
    public abstract class SelectionControlViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        protected SelectionControlViewModel()
        {
            items = new ObservableCollection<ComboboxItem>();
        }

        /// <summary>
        /// Defines a method that is called every time an item is selected in a combo box.
        /// </summary>
        public Action SelectedItemChanged;

        /// <summary>
        /// Defines a method that is called by a combo box when a key is pressed
        /// </summary>
        public Action PreviewTextInput;

        /// <summary>
        /// Define a method that adds or updates an item in the SourceItems collection of
        /// a SelectionControl.
        /// </summary>
        /// <param name="itemName">the name of the item to be added or updated.</param>
        public abstract void CreateNewItem(string itemName);

        #region Fields

        /// <summary>
        /// Static, so one logger is shared by every derived view model.
        /// </summary>
        protected static readonly Evnolio.Logger.ILogger log = Evnolio.Logger.LogHelper.GetLogger("SDK.UI|SelectionViewModel");

        private string cBoxText = string.Empty;
        private ObservableCollection<ComboboxItem> items;
        private ComboboxItem selectedItem;
        private ComboboxItem selectedComboboxItem;
        private bool isCBoxDropDownOpen;
        private string watermarkText = string.Empty;
        private bool isCBoxLabelVisible = true;
        private bool isCBoxEnabled = true;
        private bool cBoxCaretIndexToZero;
        private bool applyFilter = true;
        private string cBoxLabelContent = string.Empty;
        private string createNewItemText = string.Empty;
        /// <summary>
        /// Thickness order is left, top, right, bottom: 0 left, 12 top, 11 right, 0 bottom.
        /// </summary>
        private Margin comboboxMargin = new Margin(0, 12, 11, 0);
        private ThemeColor themeColor;

        #endregion Fields

        #region AutoProperties

        /// <summary>
        /// Placeholder item whose selection triggers CreateNewItem; derived classes create and show
        /// or hide it.
        /// </summary>
        public ComboboxItem CreateNewControl { get; set; }

        /// <summary>
        /// Holds the value SelectedItem had before its last actual change, including a change to
        /// the placeholder.
        /// </summary>
        public ComboboxItem PreviouslySelectedItem { get; private set; }

        #endregion AutoProperties

        #region Properties and Events

        /// <summary>
        /// Always empty; per-property errors come only from the indexer.
        /// </summary>
        public string Error => string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public Func<string, string> ValidateComboBox;


        #endregion

        /// <summary>
        /// Without a ValidateComboBox callback, every property reports no error.
        /// </summary>
        public string this[string columnName] => ValidateComboBox != null ? ValidateComboBox(columnName) : string.Empty;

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
            set
            {
                // Reassigning the same reference raises nothing.
                if (selectedComboboxItem == value) return;

                selectedComboboxItem = value;

                // Clearing the combo box selection also clears SelectedItem, so
                // SelectedItemChanged fires for the removal.
                if (selectedComboboxItem == null && selectedItem != selectedComboboxItem)
                    SelectedItem = null;

                OnPropertyChanged("SelectedComboboxItem");
            }
        }

        public ComboboxItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // The drop-down is closed on every assignment, even one with an unchanged value.
                IsCBoxDropDownOpen = false;

                if (selectedItem == value) return;

                PreviouslySelectedItem = selectedItem;
                selectedItem = value;

                // For the placeholder, no SelectedItemChanged or PropertyChanged is raised here.
                // selectedItem stays the placeholder unless CreateNewItem assigns another item
                // through this setter.
                if ((value != null) && value.IsCreateNewItem)
                {
                    CreateNewItem(value.ItemName);
                }
                else
                {
                    if (SelectedItemChanged != null)
                        SelectedItemChanged();

                    OnPropertyChanged("SelectedItem");
                }
            }
        }
        
        #region Combobox Properties

        public string CBoxText
        {
            get { return cBoxText; }
            set
            {
                cBoxText = value;
                OnPropertyChanged("CBoxText");
            }
        }

        public string WatermarkText
        {
            get { return watermarkText; }
            set
            {
                watermarkText = value;
                OnPropertyChanged("WatermarkText");
            }
        }

        public bool IsCBoxDropDownOpen
        {
            get { return isCBoxDropDownOpen; }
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
            get { return cBoxLabelContent; }
            set
            {
                cBoxLabelContent = value;
                OnPropertyChanged("CBoxLabelContent");
            }
        }

        public string CreateNewItemText
        {
            get { return createNewItemText; }
            set
            {
                createNewItemText = value;
                OnPropertyChanged("CreateNewItemText");
            }
        }

        public bool IsCBoxLabelVisible
        {
            get { return isCBoxLabelVisible; }
            set
            {
                isCBoxLabelVisible = value;
                OnPropertyChanged("IsCBoxLabelVisible");
            }
        }

        public bool CBoxCaretIndexToZero
        {
            get { return cBoxCaretIndexToZero; }
            set
            {
                cBoxCaretIndexToZero = value;
                OnPropertyChanged("CBoxCaretIndexToZero");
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

        public ThemeColor ThemeColor
        {
            get { return themeColor; }
            set
            {
                themeColor = value;
                OnPropertyChanged("ThemeColor");
            }
        }

        #endregion Combobox Properties

        /// <summary>
        /// Clears SelectedItem before the combo item, so SelectedItemChanged fires once if
        /// something was selected; the combo setter then finds SelectedItem already null.
        /// </summary>
        public void ResetSelectedValue()
        {
            if (CreateNewControl != null)
            {
                CreateNewControl.Hide();
            }

            SelectedItem = null;
            SelectedComboboxItem = null;
            CBoxText = string.Empty;
        }

        public void ClearCBox()
        {
            // SourceItems is publicly settable and can be null; the current selection is left
            // untouched here.
            if (SourceItems == null) return;

            SourceItems.Clear();
            CBoxText = string.Empty;

            if (CreateNewControl != null)
            {
                CreateNewControl.Hide();
            }
        }

        public void SelectItemById(string Id)
        {
            // Null, empty or unmatched ids leave the selection unchanged; matching uses exact
            // string equality.
            if (string.IsNullOrEmpty(Id))
                return;

            var itemToSelect = SourceItems.FirstOrDefault(x => x.Id == Id);

            if (itemToSelect != null)
            {
                SelectedItem = itemToSelect;
                SelectedComboboxItem = itemToSelect;
            }
        }

        #region Methods

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // leave a null invoke.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
