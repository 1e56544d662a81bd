/*
 * Holds a named group of error view models for binding. The constructor copies the given list into
 * an ObservableCollection, so later changes to that list do not reach the group. GroupName raises
 * PropertyChanged on every set, while the collection reports its own changes and its reference is
 * set only in the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Evnolio.SDK.UI.Controls.ConnectionManager;

namespace Evnolio.SDK.UI
{
   public class ErrorGroupViewModel : INotifyPropertyChanged
   {
      private string groupName;

      #region |  Constructor |

      public ErrorGroupViewModel(string groupName, IList<ErrorViewModel> errorViewModels)
      {
         this.groupName = groupName;
         // A null list makes the ObservableCollection constructor throw.
         this.ErrorViewModels = new ObservableCollection<ErrorViewModel>(errorViewModels);
      }

      #endregion

      public string GroupName
      {
         get
         {
            return groupName;
         }
         set
         {
            groupName = value;
            // Raised even when the new name equals the old one.
            OnPropertyChanged("GroupName");
         }
      }
      public ObservableCollection<ErrorViewModel> ErrorViewModels
      {
         get;
         private set;
      }
      #region | Implementation of INotifyPropertyChanged interface |

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion

      private void OnPropertyChanged(string propertyName)
      {
         // Copying to a local means a handler removed between the check and the call cannot cause
         // a null invocation.
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null)
         {
            handler(this, new PropertyChangedEventArgs(propertyName));
         }
      }
   }
}
