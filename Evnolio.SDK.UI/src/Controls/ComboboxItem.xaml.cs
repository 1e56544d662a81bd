/*
 * A combo box item that serves as its own data context, so its XAML binds straight to its
 * properties. ItemName, IsCreateNewItem and IsReadOnly raise PropertyChanged when set.
 * Information, InfoLabelVisibility, Id, ItemHeight and Context are plain auto-properties whose
 * later changes are not announced. Context carries any caller object, and ToString returns
 * ItemName.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Evnolio.SDK.UI.Controls
{
  /// <summary>
  /// Interaction logic for ComboboxItem.xaml
  /// </summary>
  public partial class ComboboxItem : ComboBoxItem, INotifyPropertyChanged
  {
    #region Fields

    /// <summary>
    /// Starts as empty rather than null, so ToString returns an empty string for an unnamed item.
    /// </summary>
    private string itemName = string.Empty;

    private bool isReadOnly;

    private bool isCreateNewItem;
    #endregion

    #region Constructors and Destructors

    public ComboboxItem(object context)
    {
      InitializeComponent();

      Context = context;
      Information = string.Empty;

      // Set after InitializeComponent so the XAML bindings resolve against this item's own
      // properties.
      DataContext = this;
      IsReadOnly = false;
      InfoLabelVisibility = true;
      // Defaults are an info label that is shown and a height of 40; changes to these two after
      // construction raise no PropertyChanged.
      ItemHeight = 40;
    }
    #endregion

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Public Properties

    public string ItemName
    {
      get
      {
        return this.itemName;
      }
      set
      {
        this.itemName = value;
        OnPropertyChanged("ItemName");
      }
    }

    public string Information { get; set; }

    public bool InfoLabelVisibility { get; set; }

    public bool IsCreateNewItem
    {
      get
      {
        return this.isCreateNewItem;
      }
      set
      {
        this.isCreateNewItem = value;
        OnPropertyChanged("IsCreateNewItem");
      }
    }

    public string Id { get; set; }

    public int ItemHeight { get; set; }

    public object Context { get; set; }

    public bool IsReadOnly
    {
      get
      {
        return this.isReadOnly;
      }
      // Only code in the same assembly can make an item read-only; other callers can only read the
      // flag.
      internal set
      {
        this.isReadOnly = value;
        OnPropertyChanged("IsReadOnly");
      }
    }
    #endregion

    #region Public Methods and Operators

    public void Show()
    {
      this.Visibility = Visibility.Visible;
    }

    public void Hide()
    {
      // Hidden keeps the item's layout space, unlike Collapsed, so the list does not shift when
      // items are hidden.
      this.Visibility = Visibility.Hidden;
    }

    public override string ToString()
    {
      return ItemName;
    }
    #endregion

    #region Methods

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
