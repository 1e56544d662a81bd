/*
 * Holds the message and close-button state for the info dialog, and raises PropertyChanged on each
 * change so bound controls update.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Evnolio.SDK.UI.Dialogs
{
    public class CustomInfoDialogViewModel : INotifyPropertyChanged
    {
        private bool isCloseBtnEnabled;
        private string infoMessage;
        private Style closeBtnStyle;

        public event PropertyChangedEventHandler PropertyChanged;

        public CustomInfoDialogViewModel(bool isCloseBtnEnabled, string infoMessage)
        {
            // The setters run here, but no handler can be subscribed yet, so these assignments
            // raise nothing.
            IsCloseBtnEnabled = isCloseBtnEnabled;
            InfoMessage = infoMessage;
        }

        public bool IsCloseBtnEnabled
        {
            get { return isCloseBtnEnabled; }
            set
            {
                isCloseBtnEnabled = value;
                OnPropertyChanged("IsCloseBtnEnabled");
            }
        }

        public string InfoMessage
        {
            get { return infoMessage; }
            set
            {
                infoMessage = value;
                OnPropertyChanged("InfoMessage");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // leave a null invoke.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
