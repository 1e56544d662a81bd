/*
 * Fills the shared selection combobox with the current user's projects and creates new projects.
 * The list is rebuilt from UserProjects, sorted with the most recently updated first, and the
 * create-new entry is appended at the end. Choosing that entry reaches CreateNewItem through the
 * base SelectedItem setter. A created project is inserted at the top and selected, and the
 * create-new entry is given a new label built from a name that is not yet in the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Evnolio.SDK.ConnectionManager.Properties;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public class ProjectSelectionViewModel : SelectionControlViewModel
    {
        #region Variables
        private IEvnolioSDK sdk;
        #endregion

        #region Constructor
        public ProjectSelectionViewModel(IEvnolioSDK sdk)
        {
            this.WatermarkText = Resources.CB_ProjectWatermarkText;
            this.CBoxLabelContent = Resources.CB_ProjectLabelText;

            // A single create-new entry is reused across refreshes; ClearCBox hides it and
            // UpdateItemsControlList shows it again.
            this.CreateNewControl = new ProjectControl
                                        {
                                            IsCreateNewItem = true,
                                            InfoLabelVisibility = false
                                        };
            this.CreateNewControl.ItemNameLbl.Foreground =
                new SolidColorBrush(Color.FromRgb(0x1C, 0x78, 0xCB));
            this.CreateNewItemText = Resources.CREATE_NEW_PROJECT;

            this.sdk = sdk;
            if (sdk != null)
            {
                this.UpdateItemsControlList();
            }
        }
        #endregion

        public void UpdateItemsControlList()
        {
            // Any failure, such as a null CurrentUser, is only logged, which leaves the list
            // however far it got: it stays empty if the failure happened after ClearCBox ran.
            try
            {
                Log.Debug("Update projects");

                this.ClearCBox();
                List<Types.Project> projects = this.sdk.CurrentUser.UserProjects;
                // Sort projects
                projects.Sort((x, y) => y.UpdatedDate.CompareTo(x.UpdatedDate));

                foreach (var p in projects)
                {
                    this.SourceItems.Add(new ProjectControl(p));
                }

                this.CreateNewControl.Show();
                this.SourceItems.Add(this.CreateNewControl);

                // The logged count includes the create-new entry.
                Log.Debug(string.Format("Projects were updated: {0}", SourceItems.Count));
            }
            catch (System.Exception e)
            {
                Log.Warn("Fail to update projects.");
                Log.Warn(e);
            }
        }

        /// <summary>
        /// Does nothing when there is no SDK or no user. itemName is the create-new entry's label,
        /// and Utils.GetTextInQuotes takes the name to pass to CreateNewProject from it.
        /// </summary>
        public override void CreateNewItem(string itemName)
        {
            if (this.sdk == null || this.sdk.CurrentUser == null)
                return;

            string name = Utils.GetTextInQuotes(itemName);
            var p = this.sdk.CurrentUser.CreateNewProject(name);
            if (p == null)
            {
                // A null result clears the selection and hides the create-new entry.
                this.ResetSelectedValue();
                return;
            }

            ProjectControl pc = new ProjectControl(p);
            this.SourceItems.Insert(0, pc);
            this.CBoxText = pc.ItemName;
            // The selection is now a real project, so this time the base setter raises
            // SelectedItemChanged.
            this.SelectedItem = pc;
            this.SelectedComboboxItem = pc;

            // Generate new project name
            List<string> pNames = this.SourceItems.Select(ci => ci.ItemName).ToList();
            // The new label comes from CreateNewItemText filled with a name derived from CBoxText
            // that differs from every name in the list.
            string uniqueName = Utils.GetUniqueName(pNames, this.CBoxText);
            this.CreateNewControl.ItemName = string.Format(this.CreateNewItemText, uniqueName);
        }
    }
}
