/*
 * Wraps a Project as a combo box item: the constructor copies its name, read-only flag and id and
 * builds Information as creator, a dash and the short update date.
 */
using System.Windows;
using System.Windows.Controls;
using Evnolio.SDK.Types;

namespace Evnolio.SDK.UI.Controls
{
   public class ProjectControl : ComboboxItem
   {
      #region | Constructor |

      public ProjectControl(Project project) : base(project)
      {
         // Must be assigned first, because the lines below read through the Project getter and
         // would hit null otherwise.
         this.project = project;
         ItemName = Project.Name;
         IsReadOnly = Project.IsReadOnly;
         Id = Project.Id;
         Information = string.Format("{0} - {1}", Project.Creator, Project.UpdatedDate.ToShortDateString());
         }

      /// <summary>
      /// Leaves Project null and the item fields unset.
      /// </summary>
      public ProjectControl(): base(null)
      {
      }

      #endregion

      #region | Fields |

      private Project project;
      #endregion
      #region | Properties |

      public Project Project
      {
         get { return project; }
      }

      #endregion
   }
}
