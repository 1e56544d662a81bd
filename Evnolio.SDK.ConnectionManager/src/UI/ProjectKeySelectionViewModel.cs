using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public class ProjectKeySelectionViewModel
    {
        private IEvnolioSDK sdk;
        public ProjectSelectionViewModel ProjectViewModel { get; private set; }
        public CellSelectionViewModel CellViewModel { get; private set; }
        public ProjectControl SelectedProject
        {
            get
            {
                if (ProjectViewModel != null)
                {
                    return ProjectViewModel.SelectedItem as ProjectControl;
                }
                return null;
            }
        }
        public CellControl SelectedCell
        {
            get
            {
                if (CellViewModel != null)
                {
                    return CellViewModel.SelectedItem as CellControl;
                }
                return null;
            }
        }
        public ProjectKeySelectionViewModel(IEvnolioSDK sdk)
        {
            this.sdk = sdk;
            ProjectViewModel = new ProjectSelectionViewModel(sdk);
            CellViewModel = new CellSelectionViewModel();

            ProjectViewModel.SelectedItemChanged += SelectedProjectChanged;
        }
        /// <summary>
        /// Loads the project list and shows the given connection's project and cell. When either
        /// one is no longer found, the saved names are shown as text and HasAccess is set to false.
        /// </summary>
        public void FillValues(EvnolioConnection connection)
        {
            UpdateProjects();

            bool isDataValid = true;
            ProjectViewModel.ResetSelectedValue();

            // A null connection, or one with neither id, restores the previously selected project,
            // if it still exists.
            if (connection == null || (string.IsNullOrEmpty(connection.ProjectId) && string.IsNullOrEmpty(connection.CellId)))
            {
                if (ProjectViewModel.PreviouslySelectedItem != null)
                {
                    ProjectControl projectControl = ProjectViewModel.SourceItems.FirstOrDefault(x => x.Id == ProjectViewModel.PreviouslySelectedItem.Id) as ProjectControl;
                    if (projectControl != null)
                    {
                        // Filtering is turned off while the text is set in code, so the drop-down
                        // does not filter on it; it is turned on again after.
                        ProjectViewModel.ApplyFilter = false;
                        ProjectViewModel.CBoxText = projectControl.ItemName;
                        ProjectViewModel.SelectedComboboxItem = projectControl;
                        ProjectViewModel.SelectedItem = projectControl;
                        List<string> itemNames = ProjectViewModel.SourceItems.Select(ci => ci.ItemName).ToList();
                        string uniqueName = Utils.GetUniqueName(itemNames, ProjectViewModel.CBoxText);
                        // Assumes a create-new entry exists in the project list; CreateNewControl
                        // is used here without a null check.
                        ProjectViewModel.CreateNewControl.ItemName = string.Format(ProjectViewModel.CreateNewItemText, uniqueName);
                        ProjectViewModel.CreateNewControl.Show();
                        ProjectViewModel.ApplyFilter = true;
                    }
                }
                CellViewModel.IsCBoxEnabled = ProjectViewModel.SelectedItem != null;
                CellViewModel.ResetSelectedValue();
            }
            else
            {
                ProjectControl projectKeyControl = ProjectViewModel.SourceItems.FirstOrDefault(x => x.Id == connection.ProjectId) as ProjectControl;
                ProjectViewModel.SelectedComboboxItem = projectKeyControl;
                ProjectViewModel.SelectedItem = projectKeyControl;
                // The saved project is gone, so its saved names are shown and the cell list has no
                // project.
                if (ProjectViewModel.SelectedItem == null)
                {
                    ProjectViewModel.CBoxText = connection.ProjectName;
                    CellViewModel.SelectedProject = null;
                    CellViewModel.CBoxText = connection.CellLabel;
                    isDataValid = false;
                }
                else
                {
                    ProjectViewModel.CBoxText = projectKeyControl.ItemName;
                    // The cell lookup depends on SelectedItem having already raised
                    // SelectedProjectChanged, which fills the cell list for this project.
                    CellControl cell = CellViewModel.SourceItems.FirstOrDefault(x => x.Id == connection.CellId) as CellControl;
                    CellViewModel.SelectedComboboxItem = cell;
                    CellViewModel.SelectedItem = cell;
                    if (cell == null)
                    {
                        isDataValid = false;
                        CellViewModel.CBoxText = connection.CellLabel;
                    }
                    else
                    {
                        CellViewModel.CBoxText = cell.ItemName;
                    }
                }
            }
            ProjectViewModel.IsCBoxDropDownOpen = false;
            CellViewModel.IsCBoxDropDownOpen = false;

            if (!isDataValid)
            {
                // Reached only on the non-null connection branch, because isDataValid is changed
                // only there.
                connection.HasAccess = false;
            }
        }
        private void UpdateProjects()
        {
            Evnolio.SDK.Types.User user = sdk.CurrentUser;
            if (user != null)
            {
                user.UpdateProjects();
            }
            ProjectViewModel.UpdateItemsControlList();
        }
        /// <summary>
        /// Keeps the cell list tied to the selected project; with no project selected the cell list
        /// gets null.
        /// </summary>
        private void SelectedProjectChanged()
        {
            ProjectControl project = ProjectViewModel.SelectedItem as ProjectControl;
            CellViewModel.SelectedProject = project == null ? null : project.Project;
        }
    }
}
