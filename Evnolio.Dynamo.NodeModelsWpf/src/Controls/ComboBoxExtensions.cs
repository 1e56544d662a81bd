using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Evnolio.Dynamo.NodeModelsWpf.Properties;

namespace Evnolio.Dynamo.NodeModelsWpf.Controls
{
    /// <summary>
    /// The key picker of the Send to and Receive from views: an editable combo box of a project's keys as
    /// CellControl items, with a "create new" entry that offers the searched text as the name of a new key.
    /// </summary>
    public static class ComboBoxExtensions
    {
        /// <summary>
        /// Adds the project's keys as the plug-in last listed them (newest first), then the "create new" entry.
        /// </summary>
        public static void AddCellItems(this ComboBox comboBox, string projectId)
        {
            foreach (var cell in SDKHolder.Instance.GetProjectCells(projectId))
            {
                comboBox.Items.Add(new CellControl(cell.Cell));
            }
            comboBox.Items.Add(new CellControl { IsCreateNewItem = true });
            comboBox.UpdateCellsFilter();
        }

        /// <summary>
        /// Selects the key with the given id and shows the menu item that pushes or pulls it; false when the list
        /// has no such key.
        /// </summary>
        public static bool SelectCellById(this ComboBox comboBox, MenuItem dataMenuItem, string cellId)
        {
            var cell = Keys(comboBox).FirstOrDefault(c => c.Id == cellId);
            if (cell == null)
            {
                return false;
            }
            comboBox.SelectedItem = cell;
            dataMenuItem.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Shows the keys whose label holds the typed text (in any case), and for a typed text the "create new"
        /// entry. The hints and the label of the chosen key, which the views put in the box, search nothing.
        /// </summary>
        public static void UpdateCellsFilter(this ComboBox comboBox)
        {
            var selected = comboBox.SelectedItem as CellControl;
            if (selected != null && selected.IsCreateNewItem)
            {
                return;
            }
            var text = comboBox.Text ?? string.Empty;
            var search = string.IsNullOrWhiteSpace(text) || text == Resources.DefaultSearchCellText
                || text == Resources.LogInMessage || (selected != null && text == selected.ItemName) ? string.Empty : text;
            comboBox.Items.Filter = item => ((CellControl)item).IsCreateNewItem
                ? search.Length > 0
                : ((CellControl)item).ItemName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
            // Named after the filter is set: a typed text shows the entry, so Cells finds it even when the filter
            // shows no key (a list that shows nothing has no logical children, see Cells).
            var createNew = Cells(comboBox).FirstOrDefault(c => c.IsCreateNewItem);
            if (createNew != null)
            {
                createNew.ItemName = string.Format(SDK.UI.Properties.Resources.CREATE_NEW_KEY,
                    SDK.UI.Utils.GetUniqueName(Keys(comboBox).Select(c => c.ItemName), search));
            }
        }

        /// <summary>
        /// Puts the text in the box and narrows the list to it.
        /// </summary>
        public static void SetFilterText(this ComboBox comboBox, string filter)
        {
            comboBox.Text = filter;
            comboBox.UpdateCellsFilter();
        }

        /// <summary>
        /// Selects the key whose label is the filter (in any case); an empty filter or one that names no key
        /// leaves the selection as it is.
        /// </summary>
        public static void SelectCellByFilter(this ComboBox comboBox, string filter)
        {
            var cell = Keys(comboBox).FirstOrDefault(c => !string.IsNullOrEmpty(filter)
                && string.Equals(c.ItemName, filter, StringComparison.OrdinalIgnoreCase));
            if (cell != null)
            {
                comboBox.SelectedItem = cell;
            }
        }

        /// <summary>
        /// The keys in the list, whatever the filter shows.
        /// </summary>
        private static IEnumerable<CellControl> Keys(ComboBox comboBox)
        {
            return Cells(comboBox).Where(c => !c.IsCreateNewItem);
        }

        /// <summary>
        /// All items of the list. The views add them to Items directly, and in that mode Items (and its
        /// SourceCollection, which is Items itself) enumerates only what the filter shows; the items added directly
        /// are the combo box's logical children, which WPF enumerates from the unfiltered list while any item is shown.
        /// </summary>
        private static IEnumerable<CellControl> Cells(ComboBox comboBox)
        {
            return LogicalTreeHelper.GetChildren(comboBox).OfType<CellControl>();
        }
    }
}
