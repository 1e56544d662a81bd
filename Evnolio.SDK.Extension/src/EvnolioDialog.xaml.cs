/*
 * A modal window that hosts both a login form and an error panel, showing only one at a time as
 * chosen by IsErrorDialog. It exposes both child controls so callers can wire them, and it passes
 * clicks on its join link on through JoinClick. Once the window has a handle, it removes the
 * system menu through user32. A left mouse-down that reaches the window lets the user drag it.
 */
namespace Evnolio.SDK.Extension
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    
    /// <summary>
    /// Interaction logic for EvnolioDialog.xaml
    /// </summary>
    public partial class EvnolioDialog : Window
    {
        /// <summary>
        /// Index given to GetWindowLong and SetWindowLong to read and write the window's style
        /// bits.
        /// </summary>
        private const int GWL_STYLE = -16; // hex constant for style changing
        /// <summary>
        /// Style bit for the system menu; clearing it also removes the title bar's close, minimize
        /// and maximize buttons.
        /// </summary>
        private const int WS_SYSMENU = 0x80000; // hex constant for system menu visibility
        private bool isErrorDialog;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        
        /// <summary>
        /// Defaults to the login view, and only in that case does focus go to the user-name box.
        /// </summary>
        public EvnolioDialog(bool isErrorPresenter = false)
        {
            this.InitializeComponent();
            
            this.ResizeMode = ResizeMode.NoResize; //not show Maximize,Minimize button
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.IsErrorDialog = isErrorPresenter;
            if (!isErrorPresenter)
            {
                this.LoginControl.loginTxtBox.Focus();
            }
        }

        public event Action<object, EventArgs> JoinClick;

        /// <summary>
        /// The setter keeps the two views mutually exclusive. Hidden keeps each view's layout slot,
        /// so switching views does not resize the content.
        /// </summary>
        public bool IsErrorDialog
        {
            get
            {
                return this.isErrorDialog;
            }

            set
            {
                this.isErrorDialog = value;
                this.EvnolioErrorControl.Visibility = this.isErrorDialog ? Visibility.Visible : Visibility.Hidden;
                this.EvnolioLoginControl.Visibility = this.isErrorDialog ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public LoginInputControl LoginControl => this.EvnolioLoginControl;

        public ErrorTextControl ErrorControl => this.EvnolioErrorControl;

        /// <summary>
        /// Hidden rather than Collapsed, so the footer keeps its space when switched off.
        /// </summary>
        public bool FooterVisible
        {
            get
            {
                return this.joinEvnolioTextBlock.Visibility == Visibility.Visible;
            }

            set
            {
                this.joinEvnolioTextBlock.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Uri HyperLink
        {
            get
            {
                return this.linkUrl.NavigateUri;
            }

            set
            {
                this.linkUrl.NavigateUri = value;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (this.JoinClick != null)
            {
                this.JoinClick(sender, e);
            }
        }

        /// <summary>
        /// The window handle exists only after the window is created, so the style change waits for
        /// Loaded. &amp; ~WS_SYSMENU clears only bit 0x80000 and keeps every other style bit read
        /// by GetWindowLong.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// With the system menu gone, this button is the way to close the window; in the login
        /// flow, closing here leaves the returned user null.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// DragMove throws unless the left button is down, so other buttons are filtered out.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
