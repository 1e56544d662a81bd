using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Evnolio.SDK.Logger;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public partial class FilteredComboBox : ComboBox
    {
        public readonly static DependencyProperty SelectedFilteredComboboxItemProperty = DependencyProperty.Register("SelectedFilteredComboboxItem", typeof(ComboboxItem), typeof(FilteredComboBox));
        public readonly static DependencyProperty CreateNewItemTextProperty = DependencyProperty.Register("CreateNewItemText", typeof(string), typeof(FilteredComboBox));
        public readonly static DependencyProperty ApplyFilterProperty = DependencyProperty.Register("ApplyFilter", typeof(bool), typeof(FilteredComboBox));
        public ComboboxItem SelectedFilteredComboboxItem
        {
            get { return (ComboboxItem)GetValue(SelectedFilteredComboboxItemProperty); }
            set { SetValue(SelectedFilteredComboboxItemProperty, value); }
        }
        public string CreateNewItemText
        {
            get { return (string)GetValue(CreateNewItemTextProperty); }
            set { SetValue(CreateNewItemTextProperty, value); }
        }
        public bool ApplyFilter
        {
            get { return (bool)GetValue(ApplyFilterProperty); }
            set { SetValue(ApplyFilterProperty, value); }
        }

        private IEvnolioLogger log = LogHelper.GetLogger("Evnolio|SDK|ConnectionManager");
        private TextBox TextBoxBase;
        private Popup popup;
        public FilteredComboBox()
        {
            InitializeComponent();
            ApplyFilter = true;
        }
        #region Private Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBoxBase = Template.FindName("PART_EditableTextBox", this) as TextBox;
            AttachTextBoxEvent();
            Unloaded += FilteredComboBox_Unloaded;
        }
        /// <summary>
        /// Rebuilds the drop-down filter from the typed text; does nothing when filtering is
        /// switched off or there is no item source.
        /// </summary>
        private void UpdateFilter()
        {
            try
            {
                if (filteredComboBox == null || filteredComboBox.Items == null || filteredComboBox.Items.SourceCollection == null || !ApplyFilter)
                {
                    return;
                }
                // The handler is detached so that writing TextBoxBase.Text below does not re-enter
                // this method; it is attached again after the try block, on both the normal and
                // the failure path.
                DetachTextBoxEvent();
                string searchTerm = filteredComboBox.Text;
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    if (TextBoxBase != null)
                    {
                        if (!string.IsNullOrEmpty(TextBoxBase.Text) && !string.IsNullOrEmpty(CreateNewItemText))
                        {
                            // The create-new entry is labelled with a name not already taken,
                            // through the CreateNewItemText format, so picking it never duplicates
                            // an existing item name.
                            ComboboxItem createNewItem = CreateNewControl;
                            if (createNewItem != null)
                            {
                                List<string> itemNames = filteredComboBox.Items.SourceCollection.OfType<ComboboxItem>().Select(i => i.ItemName).ToList();
                                string uniqueName = Utils.GetUniqueName(itemNames, TextBoxBase.Text);
                                createNewItem.ItemName = string.Format(CreateNewItemText, uniqueName);
                                createNewItem.Show();
                            }
                        }
                        // The filter is applied only when some item name contains the text;
                        // otherwise the previous filter and drop-down state stay as they were.
                        if (HasMatchingItems())
                        {
                            // Applying the filter and reopening the drop-down can select text or
                            // move the caret, so the typed text and caret position are put back
                            // afterwards.
                            int caretIndex = TextBoxBase.CaretIndex;
                            SetComboboxFilter();
                            TextBoxBase.Text = searchTerm;
                            filteredComboBox.IsDropDownOpen = true;
                            TextBoxBase.SelectionLength = 0;
                            TextBoxBase.CaretIndex = caretIndex;
                        }
                    }
                }
                else
                {
                    // Empty text clears the selection and hides the create-new entry.
                    TextBoxBase.Clear();
                    filteredComboBox.IsDropDownOpen = false;
                    filteredComboBox.SelectedIndex = -1;
                    ComboboxItem createNewItem = CreateNewControl;
                    if (createNewItem != null)
                    {
                        createNewItem.Hide();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("UpdateFilter is failed.");
                log.Warn(ex);
            }
            AttachTextBoxEvent();
        }
        /// <summary>
        /// The first source item flagged IsCreateNewItem, or null when there is none.
        /// </summary>
        internal ComboboxItem CreateNewControl
        {
            get
            {
                return filteredComboBox.Items.SourceCollection.OfType<ComboboxItem>().FirstOrDefault(control => control.IsCreateNewItem);
            }
        }
        /// <summary>
        /// Case-insensitive substring match against each item's ToString; an empty text lets every
        /// item through.
        /// </summary>
        private void SetComboboxFilter()
        {
            filteredComboBox.Items.Filter = value =>
                 string.IsNullOrEmpty(filteredComboBox.Text) ||
                (value != null && (value.ToString().IndexOf(filteredComboBox.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }
        private bool HasMatchingItems()
        {
            return filteredComboBox.Items.SourceCollection.OfType<ComboboxItem>().Any(x => !string.IsNullOrEmpty(x.ItemName) && x.ItemName.IndexOf(TextBoxBase.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        private void AttachTextBoxEvent()
        {
            if (TextBoxBase != null)
            {
                TextBoxBase.TextChanged += ComboBox_TextChanged;
            }
        }
        private void DetachTextBoxEvent()
        {
            if (TextBoxBase != null)
            {
                TextBoxBase.TextChanged -= ComboBox_TextChanged;
            }
        }
        #endregion
        private void FilteredComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            TextBoxBase.TextChanged -= ComboBox_TextChanged;
            Unloaded -= FilteredComboBox_Unloaded;
        }
        /// <summary>
        /// While the create-new entry is selected, text changes leave the filter alone, so its
        /// formatted label does not become the search term.
        /// </summary>
        private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ComboboxItem selectedItem = filteredComboBox.SelectedItem as ComboboxItem;
            if (selectedItem != null && selectedItem.IsCreateNewItem)
            {
                return;
            }
            UpdateFilter();
        }
        /// <summary>
        /// Publishes the selection, shows the chosen name in the text box without starting a filter
        /// pass, then removes the filter so that the list is complete again.
        /// </summary>
        private void FilteredComboBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                ComboboxItem selectedItem = filteredComboBox.SelectedItem as ComboboxItem;
                SelectedFilteredComboboxItem = selectedItem;
                if (selectedItem != null && selectedItem.ItemName != TextBoxBase.Text && !selectedItem.IsCreateNewItem)
                {
                    DetachTextBoxEvent();
                    TextBoxBase.Text = selectedItem.ItemName;
                    AttachTextBoxEvent();
                }
                filteredComboBox.Items.Filter = null;
                // Clears the private highlighted-item field of ComboBox by reflection (a private
                // field is found on its declaring type only); if that field is missing, GetField
                // returns null and the exception is logged here.
                typeof(ComboBox).GetField("_highlightedInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(filteredComboBox, null);
            }
            catch (Exception ex)
            {
                log.Warn("FilteredComboBox_DropDownClosed is failed.");
                log.Warn(ex);
            }
        }
        /// <summary>
        /// Left empty so that the base ComboBox focus handling does not run.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// The arrow keys close the drop-down and remove the filter instead of moving through the
        /// list.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                e.Handled = true;
                filteredComboBox.IsDropDownOpen = false;
                filteredComboBox.Items.Filter = null;
            }
        }
        private void ComboBoxArrow_Click(object sender, MouseButtonEventArgs e)
        {
            popup = Template.FindName("PART_Popup", this) as Popup;
            popup.IsOpen = true;
        }
    }
}
