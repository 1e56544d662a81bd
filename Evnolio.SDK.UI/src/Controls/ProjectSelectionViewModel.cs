/*
 * Fills the project combo box from the current user's projects and lets the user create a new
 * project from it. The constructor sets the display texts and a "create new" placeholder item,
 * then loads the list. UpdateItemsControlList works on the placeholder's dispatcher. It clears the
 * box, reloads projects with the most recently updated first, appends the placeholder last and
 * preselects the first real project. CreateNewItem runs when the base SelectedItem setter sees the
 * placeholder chosen, and puts the new project at the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evnolio.SDK.Types;

namespace Evnolio.SDK.UI.Controls
{
    public class ProjectSelectionViewModel : SelectionControlViewModel
    {
        internal User CurrentUser { get; set; }

        public ProjectSelectionViewModel(User currentUser)
        {
            WatermarkText = Properties.Resources.CB_ProjectWatermarkText;
            CBoxLabelContent = Properties.Resources.CB_ProjectLabelText;
            CreateNewItemText = Properties.Resources.CREATE_NEW_PROJECT;

            CreateNewControl = new ProjectControl { IsCreateNewItem = true, InfoLabelVisibility = false };
            CurrentUser = currentUser;
            UpdateItemsControlList();
        }

        public void UpdateItemsControlList()
        {
            try
            {
                log.Debug("Update projects");

                // Invoke is synchronous, so the count logged afterwards reflects the refilled
                // list, and the collection changes happen on the placeholder's dispatcher thread.
                CreateNewControl.Dispatcher.Invoke(new Action(() =>
                {
                    ClearCBox();

                    // With no user, the box is left empty and disabled.
                    if (CurrentUser == null)
                    {
                        IsCBoxEnabled = false;
                        return;
                    }

                    if (!IsCBoxEnabled)
                    {
                        // When re-enabling after a null user, the placeholder is replaced with a
                        // fresh one.
                        CreateNewControl = new ProjectControl { IsCreateNewItem = true, InfoLabelVisibility = false };
                        IsCBoxEnabled = true;
                    }

                    CurrentUser.UpdateProjects();

                    var pl = CurrentUser.Projects;
                    // Sorts in place in descending order because y is compared to x; a project
                    // updated in March comes before one updated in January.
                    pl.Sort((x, y) => y.UpdatedDate.CompareTo(x.UpdatedDate));

                    foreach (Project p in pl)
                    {
                        SourceItems.Add(new ProjectControl(p));
                    }

                    CreateNewControl.Show();
                    SourceItems.Add(CreateNewControl);

                    // The placeholder is appended last, so the first item is the placeholder only
                    // when there are no projects, and then nothing is preselected.
                    var item = SourceItems.FirstOrDefault();

                    if (item != null && !item.IsCreateNewItem)
                    {
                        CBoxText = item.ItemName;
                        SelectedItem = item;
                        SelectedComboboxItem = item;
                    }
                }));

                log.Debug(string.Format("Projects were updated: {0}", SourceItems.Count));
            }
            catch (Exception ex)
            {
                // Failures, including those thrown inside the dispatched delegate, are logged and
                // not rethrown, so the list may be left partly filled.
                log.Warn("Fail to update projects.");
                log.Warn(ex);
            }
        }

        public override void CreateNewItem(string itemName)
        {
            if (CurrentUser == null)
            {
                return;
            }

            var name = Utils.GetTextInQuotes(itemName);
            var proj = CurrentUser.CreateNewProject(name);

            if (proj == null)
            {
                // If creation fails, the selection and text are cleared and the placeholder is
                // hidden.
                ResetSelectedValue();
                return;
            }

            var pControl = new ProjectControl(proj);
            // Index 0 keeps the newest project at the top, matching the load order.
            SourceItems.Insert(0, pControl);

            CBoxText = pControl.ItemName;
            // This re-enters the base SelectedItem setter with a real item, which raises
            // SelectedItemChanged and the SelectedItem notification that the placeholder selection
            // skipped.
            SelectedItem = pControl;
            SelectedComboboxItem = pControl;

            IEnumerable<string> existingNames = SourceItems.Select(ci => ci.ItemName);
            // The placeholder text is rebuilt from a name that Utils.GetUniqueName derives from
            // the new project's name and the names already listed.
            string newName = Utils.GetUniqueName(existingNames, CBoxText);
            CreateNewControl.ItemName = string.Format(CreateNewItemText, newName);
        }
    }
}
