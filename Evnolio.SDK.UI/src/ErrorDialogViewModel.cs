/*
 * Turns a flat list of error view models into titled groups, one per ErrorType, for the error
 * dialog. It also exposes the send/receive enabled state and connection direction as notifying
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Evnolio.SDK.ConnectionManager;

namespace Evnolio.SDK.UI
{
    public class ErrorDialogViewModel : INotifyPropertyChanged
    {
        private bool isSendReceiveEnabled;
        public ObservableCollection<ErrorGroupViewModel> ErrorGroupViewModels { get; private set; }
        private ConnectionDirection direction;

        public bool IsSendReceiveEnabled
        {
            get { return isSendReceiveEnabled; }
            set
            {
                isSendReceiveEnabled = value;
                OnPropertyChanged("IsSendReceiveEnabled");
            }
        }

        public ConnectionDirection Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                OnPropertyChanged("Direction");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ErrorDialogViewModel(IList<ErrorViewModel> errorViewModels, bool isSendReceiveEnabled, ConnectionDirection direction)
        {
            if (errorViewModels == null)
            {
                throw new ArgumentNullException("ErrorViewModels cannot be null.");
            }

            ErrorGroupViewModels = new ObservableCollection<ErrorGroupViewModel>();

            // Groups follow the first appearance of each ErrorType, and items keep their input
            // order within a group; types A, B, A give group A with two items, then group B with
            // one.
            var groups = from item in errorViewModels
                         group item by item.ErrorType into grp
                         select grp;

            foreach (var group in groups)
            {
                // The group title comes from Utils.GetEnumDescriptions, using the enum value's
                // name.
                var title = Utils.GetEnumDescriptions<ErrorType>(group.Key.ToString());
                ErrorGroupViewModels.Add(new ErrorGroupViewModel(title, group.ToList()));
            }

            // Fields are assigned directly, so construction raises no PropertyChanged.
            this.isSendReceiveEnabled = isSendReceiveEnabled;
            this.direction = direction;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}
