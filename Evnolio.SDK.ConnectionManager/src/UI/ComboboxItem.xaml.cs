/*
 * A combobox entry that acts as its own binding source. The constructor sets DataContext to the
 * entry itself, so its XAML binds straight to these properties. Only ItemName, TextColor and
 * IsReadOnly raise PropertyChanged when they are set; the auto-properties raise nothing, so a
 * change to them after binding is not pushed to the view. Context holds whatever object the entry
 * stands for.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public partial class ComboboxItem : ComboBoxItem, INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Variables
        private string itemName = string.Empty;
        private SolidColorBrush textColor = new SolidColorBrush(Color.FromRgb(0x4A, 0x4A, 0x4A));
        #endregion

        #region Properties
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
        public bool IsCreateNewItem { get; set; }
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

        private bool isReadOnly = false;
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            // The setter is protected, so only subclasses can lock an entry; CellControl does this
            // from the cell's Locked flag.
            protected set
            {
                isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }
        #endregion
        #region Constructor
        public ComboboxItem(object context)
        {
            this.InitializeComponent();
            Context = context;
            Information = string.Empty;
            DataContext = this;
            IsReadOnly = false;
            // This default is set in the base constructor, which runs first. Subclass constructors
            // and object initializers can therefore switch it off afterwards, as CellControl and
            // the create-new project entry do.
            InfoLabelVisibility = true;
            ItemHeight = 40;
        }

        #endregion

        #region Methods

        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }
        public void Hide()
        {
            // Collapsed rather than Hidden, so a hidden entry takes up no space in the drop-down
            // list.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the display name, so any code that turns the entry into a string, such as
        /// combobox text handling, gets the label instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return ItemName;
        }
        #endregion


    
}
}
