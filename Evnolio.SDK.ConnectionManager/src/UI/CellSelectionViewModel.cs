/*
 * Fills a combobox with the cells of the selected project's data table, newest-modified first, and
 * always ends the list with one reused create-new entry. Setting SelectedProject rebuilds the list
 * and enables the combobox only for a non-null project. UpdateItemsControlListWithCells rebuilds
 * the same way from a list the caller supplies. CreateNewItem makes a cell from typed text, places
 * it at the top and selects it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Evnolio.SDK.Types;
using Evnolio.SDK.Logger;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.ConnectionManager.Properties;
using Evnolio.SDK.Assets.Management;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public class CellSelectionViewModel : SelectionControlViewModel
    {
        public Project selectedProject;
        public Project SelectedProject
        {
            get { return selectedProject; }
            set
            {
                selectedProject = value;
                // The list is rebuilt before IsCBoxEnabled changes, so a null project leaves the
                // combobox cleared and disabled.
                UpdateItemsControlList();
                IsCBoxEnabled = (selectedProject != null); // Creation enabled only when project selected.
            }
        }

        public CellSelectionViewModel()
        {
            WatermarkText = Resources.CB_KeyWatermarkText;
            CBoxLabelContent = Resources.CB_KeyLabelName;
            // This single create-new entry is re-added at the end of every rebuild, and its label
            // is reset in CreateNewItem.
            CreateNewControl = new CellControl { IsCreateNewItem = true, InfoLabelVisibility = false };
            CreateNewControl.ItemNameLbl.Foreground = new SolidColorBrush(Color.FromRgb(28, 120, 203));
            CreateNewItemText = Resources.CREATE_NEW_KEY;
        }

        public void UpdateItemsControlList()
        {
            try
            {
                // The box is cleared first, so if reading the cells throws, the catch leaves it
                // empty and without the create-new entry.
                ClearCBox();

                if (SelectedProject == null)
                {
                    return;
                }

                List<CellInfo> cells = this.SelectedProject.DataTable.GetCells();
                // Descending by modify time: cells changed at 12:00 and 10:00 appear in that
                // order, and the create-new entry comes after both.
                var sortedCells = cells.OrderByDescending(x => x.Metadata.Modify.Time).ToList();
                foreach (var item in sortedCells)
                {
                    this.SourceItems.Add(new CellControl(item));
                }
                this.SourceItems.Add(CreateNewControl);

                Log.Debug("Cells were updated: {0}", SourceItems.Count);
            }
            catch (Exception ex)
            {
                Log.Warn("Fail to update cells.");
                Log.Warn(ex);
            }
        }

        public void UpdateItemsControlListWithCells(List<CellInfo> cells)
        {
            try
            {
                ClearCBox();
                // Unlike UpdateItemsControlList, nothing is sorted here; cells keep the caller's
                // order.
                foreach (var item in cells)
                {
                    this.SourceItems.Add(new CellControl(item));
                }
                this.SourceItems.Add(CreateNewControl);

                Log.Debug("Cells were updated: {0}", SourceItems.Count);
            }
            catch (Exception ex)
            {
                Log.Warn("Fail to update cells.");
                Log.Warn(ex);
            }
        }

        public override void CreateNewItem(string itemName)
        {
            if (SelectedProject == null)
            {
                return;
            }

            CellInfo createdCell = null;
            try
            {
                var cellName = Utils.GetTextInQuotes(itemName);
                createdCell = this.SelectedProject.DataTable.Create(userMetadata: new ClientMetadata { Label = cellName });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // A failed or null create clears the selection through ResetSelectedValue and adds
            // nothing to the list.
            if (createdCell == null)
            {
                ResetSelectedValue();
                return;
            }

            var cellControl = new CellControl(createdCell);
            // Index 0 puts the new cell ahead of the existing cells, in the top slot that the
            // newest-modified cell takes in the sorted list.
            this.SourceItems.Insert(0, cellControl);
            this.SelectedComboboxItem = cellControl;
            CBoxText = cellControl.ItemName;
            SelectedItem = cellControl;

            // The create-new label is rebuilt from CreateNewItemText and a name that
            // Utils.GetUniqueName derives from every current item name and the new CBoxText.
            var items = SourceItems.Select(ci => ci.ItemName).ToList();
            var unique = Utils.GetUniqueName(items, CBoxText);
            this.CreateNewControl.ItemName = string.Format(this.CreateNewItemText, unique);
        }
    }
}
