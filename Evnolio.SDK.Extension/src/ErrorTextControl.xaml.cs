/*
 * Shows an error message with a retry button and a cancel button, and passes each button's click
 * on to subscribers through its own events. Callers set the message and choose which buttons
 * appear through write-only properties. EvnolioDialog shows this control in place of its login
 * form while it is in its error view.
 */
namespace Evnolio.SDK.Extension
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for ErrorTextControl.xaml
    /// </summary>
    public partial class ErrorTextControl : UserControl
    {
        public ErrorTextControl()
        {
            this.InitializeComponent();
            // The details area starts collapsed, so it takes no layout space until something shows
            // it.
            this.errorDetails.Visibility = Visibility.Collapsed;
            this.tryAgainBtn.Focus();
        }

        public event Action<object, EventArgs> TryAgainClick;

        public event Action<object, EventArgs> CancelClick;

        /// <summary>
        /// Flags values combine: Retry | Cancel (3) shows both buttons, and None shows neither.
        /// </summary>
        [Flags]
        public enum Mode
        {
            None = 0x0,

            Retry = 0x1,

            Cancel = 0x2,
        }
        
        /// <summary>
        /// Each flag is tested on its own. Buttons are Hidden rather than Collapsed, so they keep
        /// their space and the layout does not shift; for example, Mode.Retry shows retry and hides
        /// cancel.
        /// </summary>
        public Mode ErrorControlMode
        {
            set
            {
                if (value.HasFlag(Mode.Retry))
                {
                    this.tryAgainBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tryAgainBtn.Visibility = Visibility.Hidden;
                }

                if (value.HasFlag(Mode.Cancel))
                {
                    this.cancelBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    this.cancelBtn.Visibility = Visibility.Hidden;
                }
            }
        }

        public string ErrorText
        {
            set
            {
                this.errorDescriptionTextBlock.Text = value;
            }
        }

        /// <summary>
        /// Re-raises the click with the button as sender. With no subscribers the click does
        /// nothing.
        /// </summary>
        private void tryAgainBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.TryAgainClick != null)
            {
                this.TryAgainClick(sender, e);
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.CancelClick != null)
            {
                this.CancelClick(sender, e);
            }
        }
        
    }
}
