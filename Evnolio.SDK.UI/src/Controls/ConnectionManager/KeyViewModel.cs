/*
 * Wraps one data-table cell as a bindable key item: the constructor copies the cell's id and
 * optional label and sets the read-only and mode flags, and each property setter stores its value
 * then raises PropertyChanged with its own name. Setters notify even when the value is unchanged.
 * Because IsSelected is gated by IsReadOnly, setting a key read-only first blocks later selection
 * changes.
 */
using System.ComponentModel;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.UI.Controls;
using Evnolio.SDK.UI.Properties;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
   public class KeyViewModel : INotifyPropertyChanged
   {
      #region |  Constructor |

      /// <summary>
      /// A cell without ClientMetadata has no label.
      /// </summary>
      public KeyViewModel(CellInfo cell, bool isReadOnly, bool isToEvnolioMode = false)
      {
         CellId = cell.CellId;
         // No handler can be attached yet, so these setter notifications reach no listener.
         IsReadOnly = isReadOnly;
         CellLabel = cell.ClientMetadata?.Label;
         IsToEvnolioMode = isToEvnolioMode;
      }

      #endregion

      #region | Fields |

      private string cellLabel;
      private bool   isToEvnolioMode;
      private bool   isReadOnly;
      private bool   isSelected;

      #endregion

      #region | Implementation of INotifyPropertyChanged interface |

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion

      #region |  Properties |

      /// <summary>
      /// Set only in the constructor, so a key's id stays fixed.
      /// </summary>
      public string CellId { get; private set; }

      public string CellLabel
      {
         get { return cellLabel; }
         set
         {
            cellLabel = value;
            OnPropertyChanged("CellLabel");
         }
      }

      public bool IsToEvnolioMode
      {
         get { return isToEvnolioMode; }
         set
         {
            isToEvnolioMode = value;
            OnPropertyChanged("IsToEvnolioMode");
         }
      }

      public bool IsReadOnly
      {
         get { return isReadOnly; }
         set
         {
            isReadOnly = value;
            OnPropertyChanged("IsReadOnly");
         }
      }

      public bool IsSelected
      {
         get { return isSelected; }
         set
         {
            // Read-only keys ignore selection changes and raise no notification, so IsSelected
            // stays at its last value.
            if (IsReadOnly) return;
            isSelected = value;
            OnPropertyChanged("IsSelected");
         }
      }

      #endregion

      private void OnPropertyChanged(string propertyName)
      {
         // Copying the handler first keeps a listener removed after the null check from causing a
         // null call.
         var handler = PropertyChanged;
         if (handler != null)
         {
            handler(this, new PropertyChangedEventArgs(propertyName));
         }
      }
   }
}
