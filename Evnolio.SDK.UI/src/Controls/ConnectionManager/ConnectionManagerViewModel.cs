/*
 * Holds the connection view model collection and the IsCad flag, both read from the connection
 * manager at construction. The collection is the manager's own instance, so items added to or
 * removed from it show in both places and raise CollectionChanged for bound lists. Only IsCad
 * raises PropertyChanged; replacing ConnectionViewModels through its setter notifies no one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Evnolio.SDK.ConnectionManager;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
  public class ConnectionManagerViewModel : INotifyPropertyChanged
  {
    #region Fields

    private ObservableCollection<EvnolioConnectionViewModel> connectionViewModels;

    private bool isCad;
    #endregion

    #region Constructors and Destructors

    public ConnectionManagerViewModel(EvnolioConnectionManager connectionManager)
    {
      // The reference is shared, not copied, so edits made through either object are seen by the
      // other.
      this.connectionViewModels = connectionManager.ConnectionViewModels;
      // Read once; later changes to the manager's flag do not reach this property.
      this.isCad = connectionManager.IsCad;
    }

    #endregion

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Public Properties

    public ObservableCollection<EvnolioConnectionViewModel> ConnectionViewModels
    {
      get
      {
        return this.connectionViewModels;
      }

      // Raises no PropertyChanged, so bindings that already read the old collection keep showing
      // it.
      set
      {
        this.connectionViewModels = value;
      }
    }

    public bool IsCad
    {
      get
      {
        return this.isCad;
      }
      set
      {
        // Notifies even when the new value equals the old one.
        this.isCad = value;
        OnPropertyChanged("IsCad");
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Notifies registered clients that a property value has changed.
    /// </summary>
    /// <param name="propertyName">Name of the property used to notify listeners. </param>
    /// <remarks>
    /// Examples
    /// <code>
    /// this.OnPropertyChanged("DisplayName");
    /// </code>
    /// </remarks>
    protected void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
