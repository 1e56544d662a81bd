/*
 * Code-behind for one connection's control. It fills the selection-type combo box from enum
 * descriptions, passes button presses made inside a list item on as an event, and turns clicks,
 * key presses and focus changes into updates on the EvnolioConnectionViewModel it reads from
 * DataContext. Most handlers read DataContext on each call and do nothing when it is not that
 * type. The selection label is synced both ways: typed text goes to the view model on Return or on
 * lost focus, and changes from the host come back through SelectionInHostChanged, which is
 * re-subscribed whenever DataContext changes. A direction popup opens below the send button and
 * closes on focus loss or mouse leave.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Evnolio.SDK.ConnectionManager;
using Evnolio.Logger;
using Evnolio.SDK.UI.Helpers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
    public partial class ConnectionView
    {
        /// <summary>
        /// Raised for a press on a button inside a ListBoxItem. It carries that item's view model,
        /// which is null when the item's DataContext is another type.
        /// </summary>
        internal event ConnectionManagerSelectedItemChangedEventHandler OnBtnPressed;

        private static readonly ILogger log = LogHelper.GetLogger("Evnolio.SDK.UI.ConnectionView");
        
        public ConnectionView()
        {
            InitializeComponent();
            InitSelectionTypeOptions();
            // All three buttons share one preview handler. Because it runs on the tunneling phase,
            // it sees the press before the buttons handle it themselves.
            SendBtn.PreviewMouseLeftButtonDown += SendReceiveBtn_PreviewMouseLeftButtonDown;
            ReceiveBtn.PreviewMouseLeftButtonDown += SendReceiveBtn_PreviewMouseLeftButtonDown;
            ChangeModeBtn.PreviewMouseLeftButtonDown += SendReceiveBtn_PreviewMouseLeftButtonDown;
        }

        private void InitSelectionTypeOptions()
        {
            var names = Enum.GetNames(typeof(SelectionType));
            foreach (var name in names)
            {
                // Only names with a non-empty description are added. The combo box therefore holds
                // descriptions, not enum names, in the order Enum.GetNames returns them.
                var description = Utils.GetEnumDescriptions<SelectionType>(name);
                if (!string.IsNullOrEmpty(description))
                    SelectionCmbBox.Items.Add(description);
            }
        }
        void SendReceiveBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // While RelayCommand reports a running command, the press is ignored and not
                // marked handled, so it keeps routing as normal.
                if (RelayCommand.IsCommandRunning)
                {
                    return;
                }

                // Both lookups start from the element actually hit, not from the sender. If
                // OriginalSource is not a DependencyObject, the `as` cast passes null.
                var isListBoxItemAncestorExists = Utils.FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject) != null;
                var isButtonAncestorExists = Utils.FindAncestor<Button>(e.OriginalSource as DependencyObject) != null;

                // Presses outside any ListBoxItem are left untouched. Inside an item, a press on a
                // button raises OnBtnPressed, and any other press is swallowed.
                if (isListBoxItemAncestorExists)             
                {
                    if (isButtonAncestorExists)
                    {
                        var source = Utils.FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
                        var connectionViewModel = source.DataContext as EvnolioConnectionViewModel;
                        OnBtnPressed?.Invoke(new ConnectionManagerSelectedItemChangedEventArgs(connectionViewModel, false, true));
                    }
                    else
                    {
                        // Marking the preview event handled stops later handlers and the matching
                        // bubbling MouseLeftButtonDown, unless a handler asked for handled events.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure here never escapes into WPF's
                // input routing.
                log.Error(ex);
            }
        }

        /// <summary>
        /// Opens the direction popup at an absolute screen point 20 units below the send button's
        /// top-left corner, e.g. a button at (300, 400) puts the popup at (300, 420); the button's
        /// corner is taken from device pixels to device-independent units, as the popup places.
        /// </summary>
        private void ChangeDirection_OnClick(object sender, RoutedEventArgs e)
        {
            // AbsolutePoint makes the offsets below screen coordinates instead of offsets from a
            // placement target.
            ChangeDirectionPopup.Placement = PlacementMode.AbsolutePoint;
            var point = PresentationSource.FromVisual(SendBtn).CompositionTarget.TransformFromDevice.Transform(SendBtn.PointToScreen(new Point(0, 0)));
            
            this.ChangeDirectionPopup.HorizontalOffset = point.X;
            this.ChangeDirectionPopup.VerticalOffset = point.Y + 20;
            
            ChangeDirectionPopup.IsOpen = true;
        }

        private void ConnectionView_OnLostFocus(object sender, RoutedEventArgs e)
        {
            ChangeDirectionPopup.IsOpen = false;
        }

        /// <summary>
        /// Leaving the view closes the popup unless the pointer moved onto the popup itself. The
        /// popup then closes when the pointer leaves it.
        /// </summary>
        private void ConnectionView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!ChangeDirectionPopup.IsMouseOver)
            {
                ChangeDirectionPopup.IsOpen = false;
            }
        }

        private void ChangeDirectionPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeDirectionPopup.IsOpen = false;
        }

        private void ChangeModeBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var current = DataContext as EvnolioConnectionViewModel;
            if (current != null)
            {
                // Toggles between the two modes. Any mode other than Konstruktive becomes
                // Konstruktive, and Konstruktive becomes View.
                current.Mode = current.Mode == ConnectionMode.Konstruktive ? ConnectionMode.View : ConnectionMode.Konstruktive;
            }
        }

        private void DeleteConnectionMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var current = DataContext as EvnolioConnectionViewModel;
            if (current != null)
            {
                current.FireRequestToDelete();
            }
        }

        private void EditConnectionMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var current = DataContext as EvnolioConnectionViewModel;
            if (current != null)
            {
                // Since && binds tighter than ||, editing is refused when no connection is
                // selected, or when a CAD connection has the Write direction. Otherwise the text
                // box is seeded with the current label before the state switches, so the edit
                // starts from it.
                if(!current.IsConnectionSelected ||
                    current.IsCad && current.Direction == ConnectionDirection.Write) return;
                SelectionTextBox.Text = current.SelectionLabel;
                current.State = State.EditConnectionDetails;
            }
        }

        private void RefreshConnectionMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var current = DataContext as EvnolioConnectionViewModel;
            // Refresh re-runs the view model's send/receive command, with this view as the
            // parameter.
            current?.SendReceiveCommand.Execute(this);
        }

        private void ViewErrorMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var current = DataContext as EvnolioConnectionViewModel;
            if (current != null)
            {
                MessageBox.Show(current.ErrorText);
            }
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var current = DataContext as EvnolioConnectionViewModel;
            if (current != null)
            {
                // Read becomes Write, and any other direction becomes Read. The text box is
                // re-read after the change, so it shows whatever label the view model reports for
                // the new direction.
                if (current.Direction == ConnectionDirection.Read)
                {
                    current.Direction = ConnectionDirection.Write;
                    
                    SelectionTextBox.Text = current.SelectionLabel;
                }
                else
                {
                    current.Direction = ConnectionDirection.Read;
                    
                    SelectionTextBox.Text = current.SelectionLabel;
                }
                
            }
        }

        private void SelectionTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var selectionInput = SelectionTextBox.Text;

            var connectionView = DataContext as EvnolioConnectionViewModel;
            if (connectionView != null)
            {
                // The label is written, and FireSelectionManuallyChanged raised, only when the
                // text differs. Leaving focus without an edit raises nothing.
                if (connectionView.SelectionLabel != selectionInput)
                {
                    connectionView.SelectionLabel = selectionInput;
                    connectionView.FireSelectionManuallyChanged();
                }

            }
        }

        private void KeyViewContainer_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ChangeDirectionPopup.IsOpen = false;
        }

        private void SelectionCmbBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionCmbBox.SelectedValue != null)
            {
                var current = SelectionCmbBox.SelectedValue.ToString();
                try
                {
                    // Turns the shown description back into the enum value. Any exception from
                    // this block is dropped without logging.
                    var selectionType = Utils.GetValueFromDescription<SelectionType>(current);
                    var connectionView = DataContext as EvnolioConnectionViewModel;
                    if (connectionView != null)
                    {
                        connectionView.SelectionType = selectionType;
                        // Choosing KonstruktiveBeschreibung clears the layer choice in both the
                        // combo box and the view model. Setting SelectedItem to null re-enters
                        // LayerSelectionCmbBox_OnSelectionChanged, which ignores a null
                        // SelectedValue.
                        if (connectionView.SelectionType == SelectionType.KonstruktiveBeschreibung && connectionView.SelectionType != null)
                        {
                            LayerSelectionCmbBox.SelectedItem = null;
                            connectionView.SelectedLayerName = null;
                        }
                    }
                }
                catch (Exception)
                {
                    //don't log
                }
            }
        }

        private void LayerSelectionCmbBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LayerSelectionCmbBox.SelectedValue != null)
            {
                var connectionView = DataContext as EvnolioConnectionViewModel;
                if (connectionView != null)
                {
                    // The layer items are key/value pairs: the key is stored as the layer id and
                    // the value as the layer name.
                    var keyValuePair = (System.Collections.Generic.KeyValuePair<string, string>)LayerSelectionCmbBox.SelectedValue;
                    connectionView.SelectedLayerId = keyValuePair.Key;
                    connectionView.SelectedLayerName = keyValuePair.Value;
                }
            }
        }

        private void SelectionTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the text the same way losing focus does. Other keys are ignored.
            if (e.Key == Key.Return)
            {
                var selectionInput = SelectionTextBox.Text;
                var connectionView = DataContext as EvnolioConnectionViewModel;
                if (connectionView != null)
                {
                    if (connectionView.SelectionLabel != selectionInput)
                    {
                        connectionView.SelectionLabel = selectionInput;
                        connectionView.FireSelectionManuallyChanged();
                    }

                }
            }
        }

        private void SelectionCmbBox_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SelectionCmbBox.Visibility == Visibility.Visible)
            {
                var selectionTypes = Enum.GetNames(typeof(SelectionType));
                var connectionView = DataContext as EvnolioConnectionViewModel;
                if (connectionView != null)
                {
                    // When the combo box is shown and no type is set yet, the type defaults to
                    // Data if IsDataSelected is true, and to KonstruktiveBeschreibung otherwise.
                    if (!connectionView.SelectionType.HasValue)
                    {
                        connectionView.SelectionType = connectionView.IsDataSelected ? SelectionType.Data : SelectionType.KonstruktiveBeschreibung;
                    }

                    // The index is found by enum name among Enum.GetNames. A name that is not
                    // found gives -1, which is clamped to 0, as is 0 itself.
                    int index = Array.IndexOf(selectionTypes, connectionView.SelectionType.ToString());
                    // The handler is detached while the index is set, so this programmatic
                    // selection does not write back to the view model or clear the layer. It is
                    // re-attached right after.
                    SelectionCmbBox.SelectionChanged -= SelectionCmbBox_OnSelectionChanged;
                    SelectionCmbBox.SelectedIndex = index > 0 ? index : 0;
                    SelectionCmbBox.SelectionChanged += SelectionCmbBox_OnSelectionChanged;
                }
            }
        }

        private void SelectionEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            var current = this.DataContext as EvnolioConnectionViewModel;
            // Focus is moved only when the text box is visible.
            if (current != null && SelectionTextBox.Visibility == Visibility.Visible)
            {
                SelectionTextBox.Focus();
            }
        }

        private void ConnectionView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldViewModel = e.OldValue as EvnolioConnectionViewModel;
            if (oldViewModel != null)
                oldViewModel.SelectionInHostChanged -= SelectionInHostChanged;
            var viewModel = this.DataContext as EvnolioConnectionViewModel;
            if(viewModel != null)
            {
                // The handler is removed from the view model that was shown before, and from this
                // one first, so each view model updates the text box once, and only while shown.
                viewModel.SelectionInHostChanged -= SelectionInHostChanged;
                viewModel.SelectionInHostChanged += SelectionInHostChanged;
            }
        }

        private void SelectionInHostChanged()
        {
            // Reads the label from the current DataContext, not from whichever view model raised
            // the event.
            var viewModel = this.DataContext as EvnolioConnectionViewModel;
            if (viewModel != null)
                SelectionTextBox.Text = viewModel.SelectionLabel;
        }
    }
}
