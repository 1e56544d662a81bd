/*
 * Code-behind for a key list with an inline form for adding a key. Clicking Add swaps the Add
 * button for a name box that holds a placeholder text until it gets focus. Create strips the
 * placeholder, asks the view model taken from DataContext to add the key when a name remains, then
 * hides the form and scrolls to the end of the list. Picking a row forwards it to the view model
 * and clears the selection at once, and size changes cap the scroll area to the height the fixed
 * grids leave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evnolio.SDK.UI.Controls.ConnectionManager;
using Evnolio.SDK.UI.Properties;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
   /// <summary>
   /// Логика взаимодействия для KeyManagerView.xaml
   /// </summary>
   public partial class KeyManagerView
   {
      #region | Constructor |

      public KeyManagerView()
      {
         InitializeComponent();
         KeysGrid.SelectionChanged += KeyContainersGrid_OnSelectionChanged;
         AddBtn.Click += AddBtn_Click;
         NewKeyNameTxt.GotKeyboardFocus += NewKeyNameTxtOnGotKeyboardFocus;
         NewKeyNameTxt.LostKeyboardFocus += NewKeyNameTxtOnLostKeyboardFocus;
         SizeChanged += ContentGrid_SizeChanged;
      }

      #endregion

      #region | Private methods |

      private void NewKeyNameTxtOnLostKeyboardFocus(object sender,
                                                    KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
      {
         // Restoring the placeholder when the box loses focus means a blank box shows the hint,
         // which CreateBtn_Click strips again before it checks for a name.
         if (string.IsNullOrWhiteSpace(NewKeyNameTxt.Text)) NewKeyNameTxt.Text = Properties.Resources.PlaceholderAddBtn;
      }

      private void NewKeyNameTxtOnGotKeyboardFocus(object sender,
                                                   KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
      {
         // Clears the placeholder on focus; a typed name stays.
         if (NewKeyNameTxt.Text == Properties.Resources.PlaceholderAddBtn) NewKeyNameTxt.Text = string.Empty;
      }

      private void KeyContainersGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // A null item or a missing view model stops here.
         var selectedKey = KeysGrid.SelectedItem as KeyViewModel;
         if (selectedKey == null || KeyManagerViewModel == null) return;
         // Rows that are both read-only and in IsToEvnolioMode are not forwarded, and they stay
         // selected.
         if (selectedKey.IsReadOnly && selectedKey.IsToEvnolioMode) return;
         selectedKey.IsSelected = true;
         KeyManagerViewModel.FireSelectedItemChanged(selectedKey);
         // Clearing the selection lets the same row raise SelectionChanged again on the next
         // click; the nested event this raises finds no item and returns at the null check.
         KeysGrid.SelectedItem = null;
         selectedKey.IsSelected = false;
      }

      private void AddBtn_Click(object sender, RoutedEventArgs e)
      {
         AddBtn.Visibility = Visibility.Collapsed;
         NewKeyGrid.Visibility = Visibility.Visible;
         // Focusing the box raises GotKeyboardFocus, which clears the placeholder.
         NewKeyNameTxt.Focus();
      }

      private void CancelBtn_Click(object sender, RoutedEventArgs e)
      {
         HideNewKeyGrid();
      }

      private void CreateBtn_Click(object sender, RoutedEventArgs e)
      {
         if (KeyManagerViewModel == null) return;
         // Example: text equal to the placeholder leaves an empty keyName, so no key is added and
         // the form still closes.
         var keyName = NewKeyNameTxt.Text.Replace(Properties.Resources.PlaceholderAddBtn, "");
         if (!string.IsNullOrEmpty(keyName))
         {
            KeyManagerViewModel.AddNewKey(NewKeyNameTxt.Text);
         }
         HideNewKeyGrid();
         ScrollContainer.ScrollToBottom();
      }

      private void HideNewKeyGrid()
      {
         AddBtn.Visibility = Visibility.Visible;
         NewKeyGrid.Visibility = Visibility.Collapsed;
         NewKeyNameTxt.Text = Properties.Resources.PlaceholderAddBtn;
      }

      private void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Sizes below MinHeight leave the current limits in place.
         if(e.NewSize.Height < this.MinHeight) return;

         // Example: a new height of 400 with grids of 30 and 40 gives a MaxHeight of 330; a
         // negative result keeps the old MaxHeight.
         var height = e.NewSize.Height - this.ComboBoxGrid.ActualHeight - this.ButtonGrid.ActualHeight;
         if (height >= 0)
            this.ScrollContainer.MaxHeight = height;
         this.ScrollContainer.MaxWidth = e.NewSize.Width;
      }

      private void KeyContainersGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
      {
         // Only the sign of Delta is used, so each wheel event scrolls one line; a Delta of 0
         // scrolls up.
         if (e.Delta < 0)
            this.ScrollContainer.LineDown();
         else
            this.ScrollContainer.LineUp();
      }

      #endregion

      #region |  Properties |

      internal KeyManagerViewModel KeyManagerViewModel
      {
         // Null when DataContext is not a KeyManagerViewModel, which is why the handlers check it
         // before use.
         get { return DataContext as KeyManagerViewModel; }
      }

      #endregion
   }
}
