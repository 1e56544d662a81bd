using System.Windows;
using System.Windows.Controls;
using Evnolio.Logger;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
   /// <summary>
   /// Interaction logic for KeyView.xaml
   /// </summary>
   public partial class KeyView
   {
      #region | Constructor |

      /// <summary>
      /// Row view for one key; the two icons are bound to IsToEvnolioMode and IsReadOnly through a
      /// visibility converter, so a key in both states shows both icons.
      /// </summary>
      public KeyView()
      {
         InitializeComponent();
      }

      #endregion

      #region | Fields |

      private static ILogger log = LogHelper.GetLogger("Evnolio.SDK.UI.KeyContainerView");

      #endregion
   }
}
