/*
 * Loads the XAML layout of a user control in its constructor and adds no logic of its own.
 */
using System.Windows.Controls;

namespace Evnolio.SDK.UI.Controls
{
   /// <summary>
   /// Interaction logic for ProjectSelectionControl.xaml
   /// </summary>
   public partial class ProjectSelectionControl : UserControl
   {
      #region | Constructor |

      public ProjectSelectionControl()
      {
         InitializeComponent();
      }

      #endregion
   }
}
