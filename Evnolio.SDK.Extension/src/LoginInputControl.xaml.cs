/*
 * A login form that exposes its user name, password, remember-me box and texts as properties, and
 * raises LoginClick when the user submits. Pressing Enter in the password box or clicking the
 * login button submits at once. Enter in the user-name box first moves focus to the password box
 * if it is empty. On leaving the user-name box the form shows a hint if the name lacks an "@", and
 * the forgot-password link opens in the default handler.
 */
namespace Evnolio.SDK.Extension
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for LoginInputControl.xaml
    /// </summary>
    public partial class LoginInputControl : UserControl
    {
        public LoginInputControl()
        {
            this.InitializeComponent();
        }

        public string UserName
        {
            get
            {
                return this.loginTxtBox.Text;
            }

            set
            {
                this.loginTxtBox.Text = value;
            }
        }

        public string Password
        {
            get
            {
                return this.pswBox.Password;
            }

            set
            {
                this.pswBox.Password = value;
            }
        }

        /// <summary>
        /// Tri-state: null is possible, and ShowLoginDialog treats it the same as unchecked.
        /// </summary>
        public bool? RememberMeChecked
        {
            get
            {
                return this.rememberMeCheckBox.IsChecked;
            }

            set
            {
                this.rememberMeCheckBox.IsChecked = value;
            }
        }

        public Uri ForgotPswLink
        {
            get
            {
                return this.forgotPswUrl.NavigateUri;
            }

            set
            {
                this.forgotPswUrl.NavigateUri = value;
            }
        }

        public string LoginText
        {
            get
            {
                return this.loginLbl.Text;
            }

            set
            {
                this.loginLbl.Text = value;
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's space in the layout.
        /// </summary>
        public bool LoginBntVisible
        {
            get
            {
                return this.loginBtn.Visibility == Visibility.Visible;
            }

            set
            {
                this.loginBtn.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool RememberMeChkVisible
        {
            get
            {
                return this.rememberMeCheckBox.Visibility == Visibility.Visible;
            }

            set
            {
                this.rememberMeCheckBox.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public event Action<object, EventArgs> LoginClick;

        /// <summary>
        /// Clears both fields and both validation hints; the remember-me box, the texts and the
        /// link are left unchanged.
        /// </summary>
        public void Reset()
        {
            this.loginTxtBox.Text = string.Empty;
            this.pswBox.Password = string.Empty;
            this.invalidLoginLbl.Visibility = Visibility.Collapsed;
            this.invalidPswLbl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only Return submits, with the password box as sender and the key arguments passed as the
        /// EventArgs.
        /// </summary>
        private void PswBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (LoginClick != null) { LoginClick(sender, e); }
            }
        }

        /// <summary>
        /// Enter with an empty password (null or "") moves focus to the password box instead of
        /// submitting; with a password present it submits from here.
        /// </summary>
        private void LoginTxtBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (string.IsNullOrEmpty(pswBox.Password))
                {
                    pswBox.Focus();
                }
                else
                {
                    if (LoginClick != null) { LoginClick(sender, e); }
                }
            }
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            if (LoginClick != null) { LoginClick(sender, e); }
        }

        /// <summary>
        /// Only checks for an "@": "name@host" hides the hint, while "name" or an empty box shows
        /// it.
        /// </summary>
        private void LoginTxtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            invalidLoginLbl.Visibility = loginTxtBox.Text.Contains("@") ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// The hint stays collapsed while the user edits and is re-evaluated on leaving the box.
        /// </summary>
        private void LoginTxtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.invalidLoginLbl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ToString is called on NavigateUri, so ForgotPswLink must be set before the link can be
        /// clicked.
        /// </summary>
        private void ForgotPswUrl_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(forgotPswUrl.NavigateUri.ToString());
        }
    }
}
