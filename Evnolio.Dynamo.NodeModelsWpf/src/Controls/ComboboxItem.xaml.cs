/*
 * Defines a WPF combobox entry that binds to itself: its constructor makes the item its own
 * DataContext, so bindings read ItemName, TextColor, IsReadOnly and IsCreateNewItem, whose setters
 * raise PropertyChanged. Information, InfoLabelVisibility, Id, ItemHeight and Context are plain
 * auto-properties that raise nothing, so changing them after binding won't refresh the view. Show
 * and Hide switch Visibility, and Hide collapses the item so it takes no layout space.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evnolio.Dynamo.NodeModelsWpf.Controls
{
    /// <summary>
    /// Interaction logic for ComboboxItem.xaml
    /// </summary>
    public partial class ComboboxItem : ComboBoxItem, INotifyPropertyChanged
    {
        string itemName = string.Empty;
        /// <summary>
        /// Default text brush is a near-black grey.
        /// </summary>
        SolidColorBrush textColor = new SolidColorBrush(Color.FromRgb(36, 36, 36));
        bool isReadOnly;
        bool isCreateNewItem;
        public event PropertyChangedEventHandler PropertyChanged;

        public string ItemName
        {
            get { return itemName; }
            set
            {
                itemName = value;
                OnPropertyChanged("ItemName"); 
            }
        }

        public string Information { get; set; }

        public bool InfoLabelVisibility { get; set; }

        public bool IsCreateNewItem
        {
            get { return isCreateNewItem; }
            set
            {
                isCreateNewItem = value;
                OnPropertyChanged("IsCreateNewItem");
            }
        }
        public string Id { get; set; }

        public int ItemHeight { get; set; }

        public SolidColorBrush TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                OnPropertyChanged("TextColor");
            }
        }

        public object Context { get; set; }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            // Only code in this assembly can set the flag; CellControl sets it from the cell's
            // lock state.
            internal set
            {
                isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public ComboboxItem(object context)
        {
            this.InitializeComponent();
            this.Context = context;
            Information = string.Empty;
            // Binding to itself is what lets bindings resolve against this item's own properties.
            this.DataContext = this;
            IsReadOnly = false;
            InfoLabelVisibility = true;
            // Default row height in device-independent pixels.
            ItemHeight = 40;
        }

        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Hide()
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Lets a ComboBox that shows items as text display the name.
        /// </summary>
        public override string ToString()
        {
            return ItemName;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Checks for subscribers first, since invoking a null event would throw.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
