/*
 * View model that exposes a fixed Error to the UI as read-only properties. The only state it
 * changes is a flag for whether the details are shown, and it raises PropertyChanged for that
 * flag.
 */
using System.ComponentModel;

namespace Evnolio.SDK.UI
{
    public class ErrorViewModel : INotifyPropertyChanged
    {
        private readonly Error error;
        private bool errorDetailsVisible;

        public string EntityId
        {
            get { return error.EntityId; }
        }

        public string ErrorTitle
        {
            get { return error.ErrorTitle; }
        }

        public string Primitive
        {
            get { return error.Primitive; }
        }

        public string ErrorDetails
        {
            get { return error.ErrorDetails; }
        }

        public ErrorType ErrorType
        {
            get { return error.ErrorType; }
        }

        public bool ErrorDetailsVisible
        {
            get { return errorDetailsVisible; }
            set
            {
                errorDetailsVisible = value;
                // The event fires on every set, even when the value does not change.
                OnPropertyChanged("ErrorDetailsVisible");
            }
        }

        public ErrorViewModel(Error error)
        {
            this.error = error;
            // The details start hidden until the UI sets the flag.
            errorDetailsVisible = false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null when nothing has subscribed, so the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged Members
    }
}
