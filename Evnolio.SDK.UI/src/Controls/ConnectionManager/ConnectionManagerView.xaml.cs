/*
 * A WPF list of connection view models that turns list selection, double clicks, button presses
 * inside an item and clicks outside the items into ConnectionManagerSelectedItemChangedEventArgs
 * raised on OnSelectionChanged. When code sets SelectedItem, through SelectListItem or a button
 * press, the list's SelectionChanged handler is detached first, so the change is not reported
 * again. Work requested from outside runs through the dispatcher, and its errors are logged rather
 * than thrown. Size changes cap the scroll container to the space left under the title, and wheel
 * input scrolls that container line by line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Evnolio.SDK.ConnectionManager;
using Evnolio.Logger;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
  /// <summary>
  /// Interaction logic for ConnectionManagerView.xaml
  /// </summary>
  public partial class ConnectionManagerView : UserControl
  {
    #region Static Fields

    private static ILogger log = LogHelper.GetLogger("Evnolio.SDK|ConnectionManagerView");

    #endregion

    #region Fields

    /// <summary>
    /// Backing delegate behind the explicit add/remove accessors; handlers check it for null before
    /// raising.
    /// </summary>
    private ConnectionManagerSelectedItemChangedEventHandler onSelectionChanged;

    #endregion

    #region Constructors and Destructors

    public ConnectionManagerView()
    {
      InitializeComponent();
      SizeChanged += ContentGrid_SizeChanged;
    }

    #endregion

    #region Events

    internal event ConnectionManagerSelectedItemChangedEventHandler OnSelectionChanged
    {
      add
      {
        this.onSelectionChanged += value;
      }
      remove
      {
        this.onSelectionChanged -= value;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Unselect selected items in list.
    /// </summary>
    internal void UnselectAllListItems()
    {
      // Dispatcher.Invoke runs synchronously on the UI thread, so a caller on another thread waits
      // until the selection is cleared.
      Dispatcher.Invoke(() =>
      {
        try
        {
          this.ConnectionsGrid.UnselectAll();
        }
        catch (Exception exception)
        {
          log.Error(exception);
        }
      });
    }

    internal void SelectListItem(EvnolioConnectionViewModel connectionViewModel)
    {
      // A null view model is ignored and the current selection stays.
      if (connectionViewModel == null) return;
      Dispatcher.Invoke(() =>
      {
        try
        {
          // The handler is detached so that setting SelectedItem does not raise
          // onSelectionChanged; the finally block reattaches it even when selecting throws.
          this.DettachHandler();
          this.ConnectionsGrid.SelectedItem = connectionViewModel;
          this.ConnectionsGrid.ScrollIntoView(this.ConnectionsGrid.SelectedItem);
        }
        catch (Exception exception)
        {
          log.Error(exception);
        }
        finally
        {
          this.AttachHandler();
        }
      });
    }

    private void DettachHandler()
    {
      this.ConnectionsGrid.SelectionChanged -= this.ConnectionsGrid_OnSelectionChanged;
    }

    private void AttachHandler()
    {
      this.ConnectionsGrid.SelectionChanged += this.ConnectionsGrid_OnSelectionChanged;
    }

    private void ConnectionsGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // An event is raised only when the sender is a ListBox whose SelectedItem is a connection
      // view model, so a selection that becomes null raises nothing here.
      var lb = sender as ListBox;
      if (lb != null)
      {
        var selConnection = lb.SelectedItem as EvnolioConnectionViewModel;
        if (selConnection != null && this.onSelectionChanged != null)
        {
          this.onSelectionChanged(new ConnectionManagerSelectedItemChangedEventArgs(selConnection, false, true));
        }
      }
    }

    private void ConnectionView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var connectionView = sender as ConnectionView;
      if (connectionView != null)
      {
        // The view model comes from the clicked item's DataContext; this is the only handler that
        // passes true as the second argument.
        var connectionViewModel = connectionView.DataContext as EvnolioConnectionViewModel;
        if (connectionViewModel != null && this.onSelectionChanged != null)
        {
          this.onSelectionChanged(new ConnectionManagerSelectedItemChangedEventArgs(
                                    connectionViewModel, true, true));
        }
      }
    }

    private void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // For example, at a height of 300 with a 40-high title, MaxHeight becomes 260. Heights below
      // MinHeight leave both limits unchanged, and when the title is taller than the new height
      // only the width cap is updated.
      if (e.NewSize.Height < MinHeight)
      {
        return;
      }
      var newHeight = e.NewSize.Height - this.TitleGrid.ActualHeight;
      if (newHeight >= 0)
      {
        this.ConnectionsScrollContainer.MaxHeight = newHeight;
      }

      this.ConnectionsScrollContainer.MaxWidth = e.NewSize.Width;
    }

    /// <summary>
    /// Event will be dispatched upwards
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ConnectionsGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // A negative Delta means the wheel turned toward the user, so the list moves one line down;
      // each wheel event scrolls exactly one line, whatever its size.
      if (e.Delta < 0)
      {
        this.ConnectionsScrollContainer.LineDown();
      }
      else
      {
        this.ConnectionsScrollContainer.LineUp();
      }
    }

    private void ConnectionView_OnBtnPressed(ConnectionManagerSelectedItemChangedEventArgs e)
    {
      if (e.ConnectionViewModel != null)
      {
        // The handler is detached so that selecting the pressed item raises exactly one event, the
        // one below, instead of a second one from the list.
        DettachHandler();

        this.ConnectionsGrid.SelectedItem = e.ConnectionViewModel;

        if (this.onSelectionChanged != null)
        {
          this.onSelectionChanged(
            new ConnectionManagerSelectedItemChangedEventArgs(e.ConnectionViewModel, false, true));
        }

        AttachHandler();
      }
    }

    /// <summary>
    /// Deselect all connections when clicking outside a ConnectionView item.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Manage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // With nothing selected there is nothing to clear.
      if (this.ConnectionsGrid.SelectedItem == null) return;

      try
      {
        // as we unselect connections, for Popup must be checked first
        var popup = Utils.FindLogicalAncestor<Popup>(e.OriginalSource as DependencyObject);
        if (popup != null)
        {
          // if there is a popup do not deselect
          return;
        }

        //check if it was clicked on an listbox item
        var lboxItem = Utils.FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
        // Only clicks that land outside any ListBoxItem clear the selection.
        if (lboxItem == null)
        {
          //unselect in cm
          var selConnection = ConnectionsGrid.SelectedItem as EvnolioConnectionViewModel;
          if (selConnection != null)
          {
            // Uses the same Editing/Online guard as ConnectionsUI, so an active connection stays
            // selected.
            if (selConnection.State == State.Editing || selConnection.State == State.Online)
            {
              // if connection is in edit mode or online do not deselect
              return;
            }

            selConnection.IsConnectionSelected = false;

            // unselect all connections
            this.ConnectionsGrid.UnselectAll();

            if (this.onSelectionChanged != null)
            {
              // A null view model tells listeners that nothing is selected now.
              this.onSelectionChanged(new ConnectionManagerSelectedItemChangedEventArgs(null, false, true));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged, and the click then goes on being processed as usual.
        log.Error(ex);
      }
    }
    #endregion
  }
}
