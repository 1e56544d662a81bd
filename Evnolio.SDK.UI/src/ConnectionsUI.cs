/*
 * Wraps a connection manager in a tab view and its view model, both built once by the constructor,
 * and keeps selection in the connection list consistent between each view model's
 * IsConnectionSelected flag and the list control's own selection. Selection requests arrive from
 * callers through HighlightKey or from the list through KeyViewCtrlSelectionChanged. Each clears
 * every flag and the list selection, then marks one view model and selects it in the list, unless
 * the currently selected connection is Editing or Online. List selections are re-raised as
 * OnConnectionSelected, and connection-added notices from the tab view model are re-raised as
 * OnConnectionAdded.
 */
using System.Linq;
using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.UI.Controls;
using Evnolio.SDK.UI.Controls.ConnectionManager;

namespace Evnolio.SDK.UI
{
  public class ConnectionsUI
  {
    #region Fields

    /// <summary>
    /// Passed unchanged to the tab view model; ResetCM checks it for null before clearing it.
    /// </summary>
    private readonly EvnolioConnectionManager connectionManager;
    /// <summary>
    /// Set only by InitKeyManagerView, which the constructor runs, so every selection method can
    /// assume it exists.
    /// </summary>
    private EvnolioTabView evnolioTabView;
    private EvnolioTabViewModel evnolioTabViewModel;
    #endregion

    #region Constructors and Destructors

    public ConnectionsUI(EvnolioConnectionManager evnolioConnectionManager)
    {
      this.connectionManager = evnolioConnectionManager;
      InitKeyManagerView();
    }
    #endregion

    #region Public Events

    public event ActiveConnectionSelectionChangedEventHandler OnConnectionSelected;

    public event AddConnectionClickEventHandler OnConnectionAdded;
    #endregion

    #region Public Properties

    public EvnolioTabView EvnolioTabView
    {
      get
      {
        return this.evnolioTabView;
      }
    }
    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Unselect all selected items in list.
    /// </summary>
    public void UnselectAll()
    {
      // Only a connection that is both selected and Online blocks the reset; a selected connection
      // in the Editing state does not, unlike the guard in HighlightKey.
      var connectionViewModel =
        this.evnolioTabViewModel.ConnectionManagerViewModel.ConnectionViewModels.FirstOrDefault(
          item => item.IsConnectionSelected && item.State == State.Online);
      if (connectionViewModel != null)
      {
        // if connection is online do not change selection
        return;
      }

      UnselectAllKeys();
    }

    /// <summary>
    /// With ignoreEditState true the Editing/Online guard is skipped and the selection is forced;
    /// with false, a selected connection in either state leaves the selection as it is.
    /// </summary>
    public void HighlightKey(EvnolioConnection evnolioConnection, bool ignoreEditState = false)
    {
      if (!ignoreEditState)
      {
        //check if a connection is in edit mode or a connection is online, then no changes are allowed to UI
        EvnolioConnectionViewModel connectionViewModel =
          this.evnolioTabViewModel.ConnectionManagerViewModel.ConnectionViewModels.FirstOrDefault(x => x.IsConnectionSelected);
        if (connectionViewModel != null)
        {
          if (connectionViewModel.State == State.Editing || connectionViewModel.State == State.Online)
          {
            // if connection is in edit mode or online do not change selection
            return;
          }
        }
      }

      // Clearing comes before the lookup, so when no view model has the given Id, every item ends
      // up unselected and nothing is selected.
      UnselectAllKeys();

      EvnolioConnectionViewModel viewModelToSelect =
        this.evnolioTabViewModel.ConnectionManagerViewModel.ConnectionViewModels.FirstOrDefault(x => x.Id == evnolioConnection.Id);
      if (viewModelToSelect != null)
      {
        viewModelToSelect.IsConnectionSelected = true;
        // SelectListItem detaches the list's SelectionChanged handler while it sets the item, so
        // this does not loop back into KeyViewCtrlSelectionChanged.
        this.evnolioTabView.ConnectionManagerView.SelectListItem(viewModelToSelect);
      }
    }

    /// <summary>
    /// Clears only the connection manager; the view state is reset separately by ResetUI.
    /// </summary>
    public void ResetCM()
    {
      if (this.connectionManager != null)
      {
        this.connectionManager.Clear();
      }
    }

    public void ResetUI()
    {
      // reset keypage
      if (this.evnolioTabViewModel != null) this.evnolioTabViewModel.KeyManagerViewModel.Reset();
    }
    #endregion

    #region Event Handlers and Callbacks

    /// <summary>
    /// Handles ConnectionManagerView.OnSelectionChanged with the same Editing/Online guard as
    /// HighlightKey, but with no way to override it.
    /// </summary>
    private void KeyViewCtrlSelectionChanged(ConnectionManagerSelectedItemChangedEventArgs eventArgs)
    {
      //check if a connection is in edit mode or a connection is online, then no changes are allowed to UI
      EvnolioConnectionViewModel connectionViewModel =
        this.evnolioTabViewModel.ConnectionManagerViewModel.ConnectionViewModels.FirstOrDefault(x => x.IsConnectionSelected);
      if (connectionViewModel != null)
      {
        if (connectionViewModel.State == State.Editing || connectionViewModel.State == State.Online)
        {
          // if connection is in edit mode or online do not change selection
          return;
        }
      }

      UnselectAllKeys();
      // A null eventArgs only clears the selection. A null ConnectionViewModel, which the view
      // sends after a click outside the items, leaves everything unselected but can still raise
      // OnConnectionSelected.
      if (eventArgs != null)
      {
        if (eventArgs.ConnectionViewModel != null)
        {
          eventArgs.ConnectionViewModel.IsConnectionSelected = true;
          this.evnolioTabView.ConnectionManagerView.SelectListItem(eventArgs.ConnectionViewModel);
        }

        if (this.OnConnectionSelected != null && eventArgs.FireSelectionEvent)
        {
          // Forwards the connection from the args together with the double-click flag, and only
          // when the args ask for the event to be fired.
          this.OnConnectionSelected(new ActiveConnectionSelectionChangedEventArgs(eventArgs.EvnolioConnection, eventArgs.IsDoubleClickSelection));
        }
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Initializes the key manager view.
    /// </summary>
    private void InitKeyManagerView()
    {
      // The null check makes a second call do nothing, so view and view model are created at most
      // once.
      if (this.evnolioTabView == null)
      {
        this.evnolioTabViewModel = new EvnolioTabViewModel(this.connectionManager);
        // Subscribed before the view exists, so additions during Init are forwarded too.
        this.evnolioTabViewModel.ConnectionAdded += this.EvnolioTabViewModelOnConnectionAdded;
        // initially display key manager / key view
        this.evnolioTabView = new EvnolioTabView();
        this.evnolioTabView.Init(this.evnolioTabViewModel);

        // Subscribed only after Init, once ConnectionManagerView is available.
        this.evnolioTabView.ConnectionManagerView.OnSelectionChanged += this.KeyViewCtrlSelectionChanged;
      }
    }

    private void EvnolioTabViewModelOnConnectionAdded(AddConnectionEventArgs addConnectionEventArgs)
    {
      if (this.OnConnectionAdded != null)
      {
        this.OnConnectionAdded(addConnectionEventArgs);
      }
    }

    /// <summary>
    /// Flags and list selection are separate state, so both are cleared; clearing only the flags
    /// would leave the list showing an old selection.
    /// </summary>
    private void UnselectAllKeys()
    {
      foreach (EvnolioConnectionViewModel keyViewModel in this.evnolioTabViewModel.ConnectionManagerViewModel.ConnectionViewModels)
      {
        keyViewModel.IsConnectionSelected = false;
      }

      this.evnolioTabView.ConnectionManagerView.UnselectAllListItems();
    }
    #endregion
  }
}
