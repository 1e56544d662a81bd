/*
 * Builds the WPF side of a Dynamo node that reads data from a chosen cell of a project. It adds an
 * editable combo box that lists and filters cells, and a "+" button that opens a dialog to create
 * a cell. It also adds context-menu entries to pull data, type a new cell name, and log in or out.
 * CustomizeView must run first: it stores the model and node view, subscribes to model and login
 * events, and creates the controls that every handler later touches. Project changes, port
 * disconnections and login state switch those controls between enabled and collapsed states.
 * Choosing a different cell or pulling data adds this node's GUID to the shared pull list and
 * marks the node modified.
 */
using Autodesk.DesignScript.Runtime;
using Dynamo.Controls;
using Dynamo.Graph.Nodes;
using Dynamo.Wpf;
using Evnolio.Dynamo.NodeModels;
using Evnolio.Dynamo.NodeModelsWpf.Controls;
using Evnolio.Dynamo.NodeModelsWpf.Properties;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Logger;
using Evnolio.SDK;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;
using Evnolio.SDK.UI;
using Evnolio.SDK.UI.Controls;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evnolio.Dynamo.NodeModelsWpf
{
    /// <summary>
    /// WPF view for FromEvnolioNodeModel: wires model, login and context-menu events to a cell search
    /// combo box and a "+" button; Dispose undoes the model and login subscriptions and this view's
    /// CellChanged delegate, but not the control handlers.
    /// </summary>
    public class FromEvnolioNodeViewCustomization : INodeViewCustomization<FromEvnolioNodeModel>, IDisposable
    {
        /// <summary>
        /// Width in pixels shared by the cell combo box and the new-cell text box in the menu, so
        /// the two line up.
        /// </summary>
        private const int itemWidth = 145;
        /// <summary>
        /// Side length in pixels of the square "+" button.
        /// </summary>
        private const int buttonLength = 22;
        /// <summary>
        /// Static, so one logger serves every node view; here it only records exceptions thrown
        /// while creating a cell.
        /// </summary>
        private static ILogger Logger = LogHelper.GetLogger(Resources.DyLog);
        /// <summary>
        /// Set in CustomizeView; every handler below reads it without a null check.
        /// </summary>
        private FromEvnolioNodeModel model;
        private NodeView nodeView;
        private MenuItem itemPullData;
        private MenuItem itemNewKey;
        /// <summary>
        /// Context-menu item whose header switches between the log-in and log-out labels as login
        /// state changes.
        /// </summary>
        private MenuItem logLabel;
        private ComboBox selectionComboBox;
        private Button createCellButton;

        /// <summary>
        /// Customize nodeview for this node.
        /// </summary>
        /// <param name="model">Model - FromEvnolioNodeModel.</param>
        /// <param name="nodeView">NodeView.</param>
        public void CustomizeView(FromEvnolioNodeModel model, NodeView nodeView)
        {
            this.nodeView = nodeView;
            this.model = model;
            // Each customization resets the node to key mode; disconnecting input port 1 also
            // restores this mode.
            model.CurrentMode = Mode.UsingKey;
            model.ProjectChanged += Model_ProjectChanged;
            model.PortDisconnected += FromEvnolioNodeModel_PortDisconnected;
            model.FilterChanged += Model_FilterChanged;
            // Plain assignment replaces any delegate the model already held for CellChanged,
            // rather than adding to it.
            model.CellChanged = Model_CellChanged;

            // The view model goes both to a static member of the wrapper and to this node's model,
            // so the static value belongs to whichever node was customized last.
            ZeroTouchCoreWrapper.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
            model.DynamoView = nodeView.ViewModel.DynamoViewModel;
            // The menu and the controls must exist before the login handlers are attached, because
            // LoggedIn and LoggedOut change logLabel and selectionComboBox.
            CreateContextMenu();
            CreateUIElements();

            SDKHolder.Instance.LoggedIn += LoggedIn;
            SDKHolder.Instance.LoggedOut += LoggedOut;

            if (!SDKHolder.Instance.IsLoggedIn)
            {
                // The second argument is true here, matching LoggedOut, while failures from cell
                // creation pass false; the login warning is cleared in LoggedIn through
                // ClearRuntimeError.
                model.Warning(Resources.LogInMessage, true);
                if (SDKHolder.Instance.IsLoginPromptRequired)
                {
                    SDKHolder.Instance.LogIn();
                }
            }
        }

        public void Dispose()
        {
            model.ProjectChanged -= Model_ProjectChanged;
            model.PortDisconnected -= FromEvnolioNodeModel_PortDisconnected;
            model.FilterChanged -= Model_FilterChanged;
            model.CellChanged -= Model_CellChanged;
            SDKHolder.Instance.LoggedIn -= LoggedIn;
            SDKHolder.Instance.LoggedOut -= LoggedOut;
        }

        private void Model_ProjectChanged(object sender, EventArgs e)
        {
            // The sender carries the project id as a string; a null or empty id means no project
            // is selected, and every cell control is then disabled.
            var projId = sender as string;
            if (string.IsNullOrEmpty(projId))
            {
                ClearComboBox();
                itemNewKey.Visibility = Visibility.Collapsed;
                itemPullData.Visibility = Visibility.Collapsed;
                createCellButton.IsEnabled = false;
                return;
            }
            itemNewKey.Visibility = Visibility.Visible;
            createCellButton.IsEnabled = true;
            UpdateItemsControlList();

            // LoadedKeyId holds a cell id waiting to be restored. It is cleared only once that id
            // is found among the project's cells, so an id that is not found stays pending for
            // later project changes.
            if (!string.IsNullOrEmpty(model.LoadedKeyId) && model.CurrentProject != null)
            {
                var cells = SDKHolder.Instance.GetProjectCells(projId);
                if (cells.Any(k => k.Cell.CellId == model.LoadedKeyId))
                {
                    SelectItemById(model.LoadedKeyId);
                    model.LoadedKeyId = string.Empty;
                    model.OnNodeModified(true);
                }
            }
            // The filter is copied into the editor only while the drop-down is open, so a closed
            // box keeps its label; selecting by filter always happens.
            if (selectionComboBox.IsDropDownOpen)
            {
                selectionComboBox.SetFilterText(model.Filter);
            }
            selectionComboBox.SelectCellByFilter(model.Filter);
        }

        private void Model_FilterChanged(object sender, EventArgs e)
        {
            selectionComboBox.SelectCellByFilter(model.Filter);
        }

        private void LoggedIn()
        {
            // The control updates are sent to the UI thread, because WPF controls can only be
            // changed on the thread that owns them.
            model.DispatchOnUIThread(() =>
            {
                logLabel.Header = Resources.LabelLogOut;
                selectionComboBox.IsEnabled = true;
                selectionComboBox.Text = Resources.DefaultSearchCellText;
                model.ClearRuntimeError();
                model.OnNodeModified(true);
            });
        }

        private void LoggedOut()
        {
            // Returns every control to its logged-out state, clears the current project and shows
            // the login warning until LoggedIn clears it.
            logLabel.Header = Resources.LabelLogIn;
            itemPullData.Visibility = Visibility.Collapsed;
            itemNewKey.Visibility = Visibility.Collapsed;
            createCellButton.IsEnabled = false;
            selectionComboBox.IsEnabled = false;
            ClearComboBox();
            selectionComboBox.Text = Resources.LogInMessage;
            model.CurrentProject = null;
            model.Warning(Resources.LogInMessage, true);
            model.OnNodeModified(true);
        }

        private void Model_CellChanged()
        {
            // Rebuilding the cell list changes the combo box, so it is sent to the UI thread.
            model.DispatchOnUIThread(UpdateItemsControlList);
        }

        private void CreateContextMenu()
        {
            itemPullData = new MenuItem()
            {
                Header = "Pull data",
                Visibility = Visibility.Collapsed
            };
            nodeView.MainContextMenu.Items.Add(itemPullData);
            // The TextBox is used as the menu item's header, so a new cell name can be typed
            // inside the menu; pressing Enter creates the cell.
            var newCellItem = new TextBox()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Text = Resources.CreateKey,
                Width = itemWidth
            };
            itemNewKey = new MenuItem()
            {
                Header = newCellItem,
                Visibility = Visibility.Collapsed
            };
            nodeView.MainContextMenu.Items.Add(itemNewKey);

            logLabel = new MenuItem();
            // The header matches login state only at creation; LoggedIn and LoggedOut change it
            // later.
            logLabel.Header = SDKHolder.Instance.IsLoggedIn
                ? Resources.LabelLogOut
                : Resources.LabelLogIn;
            nodeView.MainContextMenu.Items.Add(logLabel);

            newCellItem.KeyDown += NewCellTextBox_KeyDown;
            newCellItem.GotFocus += TextBox_GotFocus;
            nodeView.MainContextMenu.Closed += MainContextMenu_Closed;

            logLabel.Click += LogButton_Click;
            itemPullData.Click += PullData;
            // Double-clicking the node does the same thing as the "Pull data" menu item.
            nodeView.MouseDoubleClick += PullData;
        }

        private void CreateUIElements()
        {
            selectionComboBox = new ComboBox()
            {
                Width = itemWidth,
                VerticalAlignment = VerticalAlignment.Center,
                IsEditable = true,
                Text = SDKHolder.Instance.IsLoggedIn
                    ? Resources.DefaultSearchCellText
                    : Resources.LogInMessage,
                IsTextSearchEnabled = false,
                IsEnabled = SDKHolder.Instance.IsLoggedIn
            };
            createCellButton = new Button()
            {
                Width = buttonLength,
                Height = buttonLength,
                IsEnabled = false,
                Content = "+"
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(selectionComboBox);
            panel.Children.Add(createCellButton);

            // ApplyTemplate builds the template now, so that PART_EditableTextBox can be found
            // before the control is loaded; if the part is not found, typing does not re-filter
            // the cells.
            selectionComboBox.ApplyTemplate();
            var templateBox = selectionComboBox.Template.FindName("PART_EditableTextBox", selectionComboBox) as TextBox;
            if (templateBox != null)
            {
                templateBox.TextChanged += TBox_TextChanged;
            }
            createCellButton.Click += CreateCellButton_Click;
            selectionComboBox.SelectionChanged += SelectionComboBox_SelectionChanged;
            selectionComboBox.GotFocus += SelectionComboBox_GotFocus;
            selectionComboBox.LostFocus += SelectionComboBox_LostFocus;
            selectionComboBox.DropDownOpened += SelectionComboBox_DropDownOpened;
            selectionComboBox.DropDownClosed += SelectionComboBox_DropDownClosed;
            nodeView.inputGrid.Children.Add(panel);
        }

        private void ClearComboBox()
        {
            // Clearing also resets the text to the default search prompt, so callers that hide the
            // cells also reset what the box shows.
            if (selectionComboBox.Items == null)
            {
                return;
            }
            selectionComboBox.Items.Clear();
            selectionComboBox.Text = Resources.DefaultSearchCellText;
        }

        private void UpdateItemsControlList()
        {
            // Rebuilds the list from scratch: the project's cells are added, then the node's
            // current cell is selected again if it has one.
            ClearComboBox();
            if (model.CurrentProject == null)
            {
                return;
            }
            selectionComboBox.AddCellItems(model.CurrentProject.Id);
            if (!string.IsNullOrEmpty(model.CurrentCellId))
            {
                SelectItemById(model.CurrentCellId);
            }
        }

        private void SelectItemById(string id)
        {
            // itemPullData goes to SelectCellById; if no item matches the id, the pull entry is
            // hidden here.
            var isItemSelected = selectionComboBox.SelectCellById(itemPullData, id);
            if (!isItemSelected)
            {
                itemPullData.Visibility = Visibility.Collapsed;
            }
        }

        private void CreateNewCell(string name, string description)
        {
            // A blank or whitespace-only name is rejected with a warning whose second argument is
            // false, and no cell is created.
            if (string.IsNullOrWhiteSpace(name))
            {
                model.Warning(Resources.EmptyKeyWarning, false);
                return;
            }
            try
            {
                ZeroTouchCoreWrapper.SetDocumentName();
                // The cell is created with an empty stream, so only its label and description are
                // stored.
                CellInfo cellInfo = model.CurrentProject.DataTable.CreateCell(Stream.Null,
                    new ClientMetadata
                    {
                        Label = name,
                        Description = description
                    });
                var newItemfromControl = new CellControl(cellInfo);
                selectionComboBox.Items.Add(newItemfromControl);
                // Setting SelectedItem raises SelectionChanged, which stores the new cell's id in
                // the model and marks the node modified.
                selectionComboBox.SelectedItem = newItemfromControl;
                model.ValueJson = string.Empty;
            }
            catch (Exception ex)
            {
                // A failure is logged and its message shown as a warning; the combo box is left
                // unchanged.
                Logger.Error(ex);
                model.Warning(ex.Message, false);
            }
        }

        private void SelectionComboBox_DropDownClosed(object sender, EventArgs e)
        {
            Keyboard.ClearFocus();
            var selectedCell = selectionComboBox.SelectedItem as CellControl;
            // When the drop-down closes, the box shows the selected cell's label, or the default
            // prompt when nothing is selected.
            selectionComboBox.Text = selectedCell != null ? selectedCell.CellInfo.ClientMetadata.Label : Resources.DefaultSearchCellText;
        }

        private void TBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit of the editable text filters the cell list again.
            selectionComboBox.UpdateCellsFilter();
        }

        private void CreateCellButton_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog is modal; anything other than OK cancels with no cell created.
            // It is disposed once answered.
            using (var Form = new CreateCellForm())
            {
                if (Form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                CreateNewCell(Form.CellName, Form.CellDescription);
            }
        }

        private void SelectionComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The default prompt is set first and replaced by the selected cell's label when there
            // is a selection.
            selectionComboBox.Text = Resources.DefaultSearchCellText;
            if (selectionComboBox.SelectedItem != null)
            {
                var selectCell = selectionComboBox.SelectedItem as CellControl;
                selectionComboBox.Text = selectCell.CellInfo.ClientMetadata.Label;
            }
        }

        private void SelectionComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box opens the drop-down and fills the editor with the model's current
            // filter.
            selectionComboBox.IsDropDownOpen = true;
            selectionComboBox.SetFilterText(model.Filter);
        }

        private void SelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedCell = selectionComboBox.SelectedItem as CellControl;
            if (selectedCell != null)
            {
                // For the create-new item, GetTextInQuotes takes the cell name from the item's
                // ItemName, and a cell with no description is created.
                if (selectedCell.IsCreateNewItem)
                {
                    var cellName = SDK.UI.Utils.GetTextInQuotes(selectedCell.ItemName);
                    CreateNewCell(cellName, string.Empty);
                }
                else if (selectedCell.CellInfo.CellId != model.CurrentCellId)
                {
                    // Choosing the current cell again does nothing; choosing a different cell adds
                    // this node's GUID to the pull list, stores the cell id and marks the node
                    // modified.
                    SDKHolder.Instance.GuidsPullData.Add(model.GUID.ToString());
                    model.CurrentCellId = selectedCell.CellInfo.CellId;
                    model.OnNodeModified(true);
                }
            }
        }

        private void MainContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // When the menu closes, the placeholder text comes back, so the next time the menu
            // opens it shows the prompt; TextBox_GotFocus empties it again.
            var itemfromMenu = itemNewKey.Header as TextBox;
            if (itemfromMenu != null)
            {
                itemfromMenu.Text = Resources.CreateKey;
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var item = sender as TextBox;
            if (item != null)
            {
                // Focusing the new-cell text box removes the placeholder, so typing starts from
                // empty.
                item.Text = string.Empty;
            }
        }

        private void NewCellTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var item = sender as TextBox;
            // Only the Enter key with a current project set creates a cell; CreateNewCell uses
            // model.CurrentProject without checking it.
            if (e.Key == Key.Return && item != null && model.CurrentProject != null)
            {
                CreateNewCell(item.Text, string.Empty);
            }
        }

        private void SelectionComboBox_DropDownOpened(object sender, EventArgs e)
        {
            selectionComboBox.Items.OfType<ProjectControl>().Select(x =>
            {
                x.Visibility = Visibility.Visible;
                return x.Visibility;
            });
        }

        /// <summary>
        /// Shared by the menu click and the node double-click; it adds this node's GUID to the pull
        /// list before marking the node modified, which asks for its data to be pulled.
        /// </summary>
        private void PullData(object sender, EventArgs e)
        {
            SDKHolder.Instance.GuidsPullData.Add(model.GUID.ToString());
            model.OnNodeModified(true);
        }

        private void FromEvnolioNodeModel_PortDisconnected(PortModel port)
        {
            // Disconnecting an output port changes nothing; only input ports matter.
            if (port.PortType == PortType.Output)
            {
                return;
            }
            if (port.Index == 1)
            {
                model.CurrentMode = Mode.UsingKey;
            }
            // Losing input 0 drops the project and disables the cell controls, just as an empty
            // project id does in Model_ProjectChanged.
            if (port.Index == 0)
            {
                model.CurrentProject = null;
                itemNewKey.Visibility = Visibility.Collapsed;
                itemPullData.Visibility = Visibility.Collapsed;
                createCellButton.IsEnabled = false;
                ClearComboBox();
            }
        }

        private void LogButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles login state; the LoggedIn or LoggedOut event then updates the menu label and
            // the controls.
            if (SDKHolder.Instance.IsLoggedIn)
            {
                SDKHolder.Instance.LogOut();
                return;
            }
            SDKHolder.Instance.LogIn();
        }
    }

    /// <summary>
    /// Hidden from the Dynamo library and marked as a meta node; it declares no members, so it
    /// behaves as a bare NodeModel.
    /// </summary>
    [IsVisibleInDynamoLibrary(false)]
    [IsMetaNode]
    internal class EvnolioDummyNode : NodeModel
    {
    }
}
