/*
 * A combo box whose editable text filters its items as the user types. TextChanged on the template
 * text box runs UpdateFilter. UpdateFilter detaches that handler while it rewrites the text,
 * relabels the create-new item with a unique name, applies a case-insensitive substring filter,
 * reopens the dropdown and then reattaches the handler. Closing the dropdown publishes the
 * selection in SelectedFilteredComboboxItem and removes the filter. SetWidthConnectionsList sizes
 * items to the control width and leaves room for a scroll bar when the list overflows. The text
 * box is found in OnApplyTemplate, and until then the attach and detach calls do nothing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Evnolio.Logger;

namespace Evnolio.SDK.UI.Controls
{
   public partial class FilteredComboBox
   {
      public static readonly DependencyProperty SelectedFilteredComboboxItemProperty =
         DependencyProperty.Register("SelectedFilteredComboboxItem", typeof(ComboboxItem), typeof(FilteredComboBox));

      public static readonly DependencyProperty CreateNewItemTextProperty =
         DependencyProperty.Register("CreateNewItemText", typeof(string), typeof(FilteredComboBox));

      /// <summary>
      /// Registered without a default, so it starts false and the constructor turns it on; when
      /// false, UpdateFilter returns at once and Return never picks the create-new item.
      /// </summary>
      public static readonly DependencyProperty ApplyFilterProperty =
         DependencyProperty.Register("ApplyFilter", typeof(bool), typeof(FilteredComboBox));

      /// <summary>
      /// When true and the dropdown is open, any text selection in the edit box moves the caret
      /// back to index 0.
      /// </summary>
      public static readonly DependencyProperty SetCaretIndexToZeroProperty =
         DependencyProperty.Register("SetCaretIndexToZero", typeof(bool), typeof(FilteredComboBox));

      public static readonly DependencyProperty ThemeColorProperty =
         DependencyProperty.Register("ThemeColor", typeof(ThemeColor), typeof(FilteredComboBox));

      #region | Constructor |

      public FilteredComboBox()
      {
         InitializeComponent();
         ApplyFilter = true;
         Loaded += FilteredComboBox_Loaded;
         Unloaded += FilteredComboBox_Unloaded;
      }

      #endregion

      #region | Fields |

      private static readonly ILogger log = LogHelper.GetLogger("SDK.UI|FilteredComboBox");
      /// <summary>
      /// Template edit box, null until OnApplyTemplate finds it.
      /// </summary>
      private TextBox TextBoxBase;
      private Popup   popup;
      /// <summary>
      /// Subtracted from ActualWidth when items are sized; see SetWidthConnectionsList.
      /// </summary>
      private double  borderWidth = 2.0;
      private double  scrollWidth = 17.0;
      #endregion

      #region |  Properties |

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

      public bool SetCaretIndexToZero
      {
         get { return (bool)GetValue(SetCaretIndexToZeroProperty); }
         set { SetValue(SetCaretIndexToZeroProperty, value); }
      }

      public ThemeColor ThemeColor
      {
         get { return (ThemeColor)GetValue(ThemeColorProperty); }
         set { SetValue(ThemeColorProperty, value); }
      }

      #endregion

      #region | Public methods |

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();
         // SelectionChanged is hooked here once per template, while TextChanged goes through
         // Attach/DetachTextBoxEvent so it can be switched off during updates.
         TextBoxBase = Template.FindName("PART_EditableTextBox", this) as TextBox;
         if (TextBoxBase != null)
         {
            TextBoxBase.SelectionChanged += TextBoxBase_SelectionChanged;
         }
      }

      #endregion

      #region | Private methods |

      internal ComboboxItem CreateNewControl
      {
         // Searches the unfiltered SourceCollection, so the create-new entry is found even while
         // the filter hides it.
         get { return filteredComboBox.Items.SourceCollection.OfType<ComboboxItem>().FirstOrDefault(control => control.IsCreateNewItem); }
      }

      private void UpdateFilter()
      {
         #region | Try Catch |

         try
         {
            // This return comes before the detach, so the TextChanged handler stays attached.
            if (filteredComboBox == null || filteredComboBox.Items == null ||
                filteredComboBox.Items.SourceCollection == null || !ApplyFilter) return;
            // Detached for the whole update so text written below does not re-enter this method;
            // the attach at the end also runs after a caught exception.
            DetachTextBoxEvent();
            var filterValue = filteredComboBox.Text;
            if (!string.IsNullOrEmpty(filterValue))
            {
               // Apply filter over items.
               if (TextBoxBase != null)
               {
                  if (!string.IsNullOrEmpty(TextBoxBase.Text) && !string.IsNullOrEmpty(CreateNewItemText))
                  {
                     var createNewItem = CreateNewControl;
                     if (createNewItem != null)
                     {
                        // All item names, including the create-new item's current label, go to
                        // Utils.GetUniqueName with the typed text, and the result fills {0} in
                        // CreateNewItemText, e.g. "New: {0}" becomes "New: " plus that name.
                        var projectNames = filteredComboBox.Items.SourceCollection.OfType<ComboboxItem>().Select(i => i.ItemName);
                        var generatedProjectName = Utils.GetUniqueName(projectNames, TextBoxBase.Text);
                        createNewItem.ItemName = string.Format(CreateNewItemText, generatedProjectName);
                        createNewItem.Show();
                     }
                  }
                  // When no ItemName matches, the filter, widths and dropdown keep their previous
                  // state.
                  if (HasMatchingItems())
                  {
                     // The caret and the text captured before filtering are both put back after
                     // the list changes.
                     var cursorPosition = TextBoxBase.CaretIndex;
                     SetComboboxFilter();
                     SetWidthConnectionsList(filteredComboBox);
                     TextBoxBase.Text = filterValue;
                     filteredComboBox.IsDropDownOpen = true; // You need to reopen the dropwown - because we override the item collection there!
                     TextBoxBase.SelectionLength = 0; // Otherwise the typed text will be selected -> update of the dropdown overrides typed text!!!
                     TextBoxBase.CaretIndex = cursorPosition; // Set the cursor position back to the end !!!
                  }
               }
            }
            else
            {
               // Empty text closes the dropdown, drops the selection and hides the create-new
               // item.
               TextBoxBase.Clear();
               filteredComboBox.IsDropDownOpen = false;
               filteredComboBox.SelectedIndex = -1;
               var ci = CreateNewControl;
               if (ci != null) ci.Hide();
            }
         }
         catch (Exception ex)
         {
            log.Warn("UpdateFilter is failed.");
            log.Warn(ex);
         }
         #endregion

         AttachTextBoxEvent();
      }

      private void SetComboboxFilter()
      {
         // Keeps every item while the text is empty; otherwise an item stays when its ToString
         // contains the text ignoring case, e.g. "ab" keeps "Lab1" and "ABC".
         filteredComboBox.Items.Filter = value =>
            string.IsNullOrEmpty(filteredComboBox.Text) || (value != null &&
            value.ToString().IndexOf(filteredComboBox.Text, StringComparison.OrdinalIgnoreCase) >= 0);
      }

      private bool HasMatchingItems()
      {
         // Matches on ItemName rather than ToString and skips items with an empty name; only this
         // result decides whether the filter is reapplied.
         return filteredComboBox.Items.SourceCollection.OfType<ComboboxItem>().Any(
            x => !string.IsNullOrEmpty(x.ItemName) && x.ItemName.IndexOf(TextBoxBase.Text, StringComparison.OrdinalIgnoreCase) >= 0);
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

      #region | Event Handlers |
      #region | Protected |

      /// <summary>
      /// With an empty body, the base ComboBox handling of focus moving into or out of the control
      /// does not run.
      /// </summary>
      protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
      {
      }

      #endregion
      #region | Private |

      /// <summary>
      /// Each load detaches the handler before it attaches it, so it is never there twice. Unload
      /// removes it and then unhooks itself, so a second unload does nothing.
      /// </summary>
      private void FilteredComboBox_Loaded(object sender, RoutedEventArgs e)
      {
         DetachTextBoxEvent();
         AttachTextBoxEvent();
      }

      private void FilteredComboBox_Unloaded(object sender, RoutedEventArgs e)
      {
         DetachTextBoxEvent();
         Unloaded -= FilteredComboBox_Unloaded;
      }

      private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         var currentItem = filteredComboBox.SelectedItem as ComboboxItem;
         if (currentItem == null || !currentItem.IsCreateNewItem) // Do not update filter if user has selected CREATE NEW item.
            UpdateFilter();
      }

      private void FilteredComboBox_DropDownClosed(object sender, EventArgs e)
      {
         #region | Try Catch |

         try
         {
            var selectedItem = filteredComboBox.SelectedItem as ComboboxItem;
            // Set on every close, and set to null when nothing is selected.
            SelectedFilteredComboboxItem = selectedItem;            
            // A real item replaces the typed text with its name while TextChanged is detached, so
            // no new filtering runs; the create-new item leaves the typed text as it is.
            if (selectedItem != null && selectedItem.ItemName != TextBoxBase.Text && !selectedItem.IsCreateNewItem)
            {
               DetachTextBoxEvent();
               TextBoxBase.Text = selectedItem.ItemName;
               AttachTextBoxEvent();
            }
            // Removing the filter restores the full list for the next opening.
            filteredComboBox.Items.Filter = null;
            // This private ComboBox field holds the highlighted entry. It is reset by reflection
            // (on ComboBox, the only type a private field is found on) so a stale highlight from
            // the filtered list does not carry over, and nothing happens if the field does not exist.
            var highlightedInfoField = typeof(ComboBox).GetField("_highlightedInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            if (highlightedInfoField != null) highlightedInfoField.SetValue(filteredComboBox, null);
         }
         catch (Exception ex)
         {
            log.Warn("FilteredComboBox_DropDownClosed is failed.");
            log.Warn(ex);
         }
         #endregion
      }

      protected override void OnPreviewKeyDown(KeyEventArgs e)
      {
         base.OnPreviewKeyDown(e);
         // Up and Down close the list and clear the filter; marking the preview event handled
         // keeps the key from the normal KeyDown handling, so the arrows do not step through
         // items.
         switch (e.Key)
         {
            case Key.Up:
               e.Handled = true;
               filteredComboBox.IsDropDownOpen = false;
               filteredComboBox.Items.Filter = null;
               break;
            case Key.Down:
               e.Handled = true;
               filteredComboBox.IsDropDownOpen = false;
               filteredComboBox.Items.Filter = null;
               break;
            case Key.Return:
               // Return with typed text, no selection and filtering on picks the create-new item,
               // and while it is selected later text changes skip UpdateFilter.
               if (!string.IsNullOrEmpty(TextBoxBase.Text) && filteredComboBox.SelectedItem == null
                   && CreateNewControl != null && ApplyFilter)
               {
                  filteredComboBox.SelectedItem = CreateNewControl;
                  filteredComboBox.IsDropDownOpen = false;
               }
               break;
         }
      }

      #region | Combobox arrow |

      private void ComboBoxArrow_Click(object sender, MouseButtonEventArgs e)
      {
         // The popup is looked up on each click, and item widths are set before it opens.
         popup = Template.FindName("PART_Popup", this) as Popup;
         SetWidthConnectionsList(filteredComboBox);
         popup.IsOpen = true;
      }

      #endregion

      #region | Combobox text |

      private void TextBoxBase_SelectionChanged(object sender, RoutedEventArgs e)
      {
         var textBox = sender as TextBox;
         if (textBox != null && IsDropDownOpen && textBox.SelectionLength > 0 && SetCaretIndexToZero)
         {
            textBox.CaretIndex = 0;
         }
      }

      #endregion
      #region | Combobox list |

      private void SetWidthConnectionsList(FilteredComboBox listConnections)
      {
         if(listConnections.Items == null) return;
         // Estimated height is the count of the current filtered Items view times the first item's
         // height, less one item when create-new is collapsed. Example: 10 items of 20 give 200,
         // minus 20 is 180; above a MaxDropDownHeight of 150, an ActualWidth of 200 gives each
         // item 200 - 2 - 17 = 181, otherwise 198.
         var heightOfCombobox = 0.0;
         var firstItem = listConnections.Items.OfType<ComboboxItem>().FirstOrDefault();
         if (firstItem != null)
         {
            heightOfCombobox = listConnections.Items.Count * firstItem.ItemHeight;
         }

         if (listConnections.CreateNewControl != null &&
             listConnections.CreateNewControl.Visibility == Visibility.Collapsed)
         {
            heightOfCombobox -= listConnections.CreateNewControl.ItemHeight;
         }

         foreach (var item in listConnections.Items.OfType<ComboboxItem>())
         {
            if (heightOfCombobox > listConnections.MaxDropDownHeight)
            {
               item.Width = listConnections.ActualWidth - borderWidth - scrollWidth;
            }
            else
            {
               item.Width = listConnections.ActualWidth - borderWidth;
            }
         }
      }

      #endregion
      #endregion
      #endregion
   }
}
