/*
 * Builds and drives the WPF controls that a Dynamo node view shows for a ToEvnolioNodeModel: an
 * editable combo box listing the cells of the model's current project, a "+" button that opens a
 * cell-creation form, and three context-menu entries (push data, a new-key text box, log in/out).
 * CustomizeView must run first: it stores the model and view, subscribes to model and SDK login
 * events, then builds the menu and the combo box. User actions write back into the model
 * (CurrentCellId, PushData) and call OnNodeModified to mark the node modified. Model events
 * (project, filter, cell, port disconnect) and SDK login events flow the other way to refresh the
 * controls. Dispose removes the model and SDK subscriptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dynamo.Controls;
using Dynamo.Graph.Nodes;
using Dynamo.Wpf;
using Evnolio.Dynamo.NodeModels;
using Evnolio.Dynamo.NodeModelsWpf.Controls;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Logger;
using Evnolio.SDK;
using Evnolio.SDK.UI.Controls;

namespace Evnolio.Dynamo.NodeModelsWpf
{
    /// <summary>
    /// Sets interations for ui elements in the node view
    /// </summary>
    public class ToEvnolioNodeViewCustomization : INodeViewCustomization<ToEvnolioNodeModel>, IDisposable
    {
        /// <summary>
        /// Static, so one logger is shared by every view instance; here it only records exceptions
        /// from cell creation.
        /// </summary>
        private static ILogger Logger = LogHelper.GetLogger(Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.DyLog);
        /// <summary>
        /// Pixel width shared by the combo box and the new-key text box; buttonLength is both width
        /// and height of the square "+" button.
        /// </summary>
        const int itemWidth = 145;
        const int buttonLength = 22;

        /// <summary>
        /// Both are set only in CustomizeView, and every handler below dereferences them, so no
        /// handler may run before CustomizeView.
        /// </summary>
        private ToEvnolioNodeModel model;
        private NodeView nodeView;

        // Main Menu
        private MenuItem itemPushData;
        /// <summary>
        /// Its header is a TextBox rather than text; visible only while the model has a non-empty
        /// project id.
        /// </summary>
        private MenuItem itemNewKey;
        /// <summary>
        /// Header switches between the log-in and log-out labels as the SDK raises LoggedIn and
        /// LoggedOut.
        /// </summary>
        private MenuItem logLabel;

        /// <summary>
        /// Editable, with WPF's built-in text search turned off; typed text is routed through
        /// TBox_TextChanged to UpdateCellsFilter instead.
        /// </summary>
        private ComboBox selectionComboBox;
        /// <summary>
        /// Disabled until Model_ProjectChanged receives a non-empty project id.
        /// </summary>
        private Button createCellButton;

        /// <summary>
        ///     Customize elements in node view and  subscribes for the dynamo events.
        /// </summary>
        public void CustomizeView(ToEvnolioNodeModel model, NodeView nodeView)
        {
            this.nodeView = nodeView;
            this.model = model;
            // Each new view resets the model to cell-selection mode, whatever mode it held before.
            model.CurrentMode = Mode.SelectCell;
            // Assigned with "=" rather than "+=", so this view replaces any earlier CellChanged
            // handler; Dispose detaches it.
            model.CellChanged = Model_CellChanged;
            model.ProjectChanged += Model_ProjectChanged;
            model.PortDisconnected += ToEvnolioNodeModel_PortDisconnected;
            model.FilterChanged += Model_FilterChanged;

            // Stored in a static property, so the view model of the most recently customized node
            // replaces any earlier one.
            ZeroTouchCoreWrapper.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
            // The menu must be built before the combo box and button exist, and both before the
            // SDK subscriptions below, because the login handlers write to logItem, the combo box
            // and the button.
            CreateContextMenu();
            CreateUIElements();

            // The SDK is a singleton, so these subscriptions keep this view reachable until
            // Dispose removes them.
            SDKHolder.Instance.LoggedIn += LoggedIn;
            SDKHolder.Instance.LoggedOut += LoggedOut;

            // While logged out, the warning stays on the node; the login prompt opens only when
            // the SDK reports that one is required.
            if(!SDKHolder.Instance.IsLoggedIn)
            {
                model.Warning(Properties.Resources.LogInMessage, true);
                if (SDKHolder.Instance.IsLoginPromptRequired)
                {
                    SDKHolder.Instance.LogIn();
                }
            }
        }

        /// <summary>
        ///     Unsubscribes for the dynamo events.
        /// </summary>
        public void Dispose()
        {
            model.ProjectChanged -= Model_ProjectChanged;
            model.PortDisconnected -= ToEvnolioNodeModel_PortDisconnected;
            model.FilterChanged -= Model_FilterChanged;
            model.CellChanged -= Model_CellChanged;

            SDKHolder.Instance.LoggedIn -= LoggedIn;
            SDKHolder.Instance.LoggedOut -= LoggedOut;
        }

        #region SDK & dynamo callbacks

        private void LoggedIn()
        {
            // Control updates are marshalled through DispatchOnUIThread, since WPF controls may
            // only be touched from the thread that owns them.
            model.DispatchOnUIThread(() =>
            {
                logLabel.Header = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.LabelLogOut;
                selectionComboBox.IsEnabled = true;
                selectionComboBox.Text = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.DefaultSearchCellText;
                model.ClearRuntimeError();
                // After clearing the runtime error, marking the node modified lets it run again
                // now that the SDK is usable.
                model.OnNodeModified(true);
            });
        }

        private void LoggedOut()
        {
            // Returns the view to its logged-out state: both menu items hidden, button and combo
            // box disabled, list emptied, project dropped, warning shown.
            logLabel.Header = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.LabelLogIn;
            itemPushData.Visibility = Visibility.Collapsed;
            itemNewKey.Visibility = Visibility.Collapsed;
            createCellButton.IsEnabled = false;
            selectionComboBox.IsEnabled = false;
            ClearComboBox();

            // Written after ClearComboBox, which sets the default search text, so the login prompt
            // replaces it.
            selectionComboBox.Text = Properties.Resources.LogInMessage;
            model.CurrentProject = null;
            model.Warning(Properties.Resources.LogInMessage, true);
            model.OnNodeModified(true);
        }

        #endregion

        /// <summary>
        /// Create elements on node view
        /// </summary>
        private void CreateUIElements()
        {
            selectionComboBox = new ComboBox()
            {
                Width = itemWidth,
                VerticalAlignment = VerticalAlignment.Center,
                IsEditable = true,
                Text = SDKHolder.Instance.IsLoggedIn
                    ? Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.DefaultSearchCellText
                    : Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.LogInMessage,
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

            StackPanel sp = new StackPanel
            {
                Orientation = Orientation.Horizontal,
            };

            sp.Children.Add(selectionComboBox);
            sp.Children.Add(createCellButton);

            // Forces the template to be applied now so the PART_EditableTextBox part exists;
            // otherwise FindName returns null before the control is loaded and the TextChanged
            // hook is quietly skipped.
            selectionComboBox.ApplyTemplate();
            TextBox box = selectionComboBox.Template.FindName("PART_EditableTextBox", selectionComboBox) as TextBox;

            if (box != null)
            {
                box.TextChanged += TBox_TextChanged;
            }

            createCellButton.Click += CreateCellButton_Click;
            selectionComboBox.SelectionChanged += SelectionComboBox_SelectionChanged;
            selectionComboBox.GotFocus += SelectionComboBox_GotFocus;
            selectionComboBox.LostFocus += SelectionComboBox_LostFocus;
            selectionComboBox.DropDownOpened += SelectionComboBox_DropDownOpened;
            selectionComboBox.DropDownClosed += SelectionComboBox_DropDownClosed;

            // The combo box and button sit side by side in the node's input grid.
            nodeView.inputGrid.Children.Add(sp);
        }

        #region Combobox

        private void ClearComboBox()
        {
            // Guard so an Items collection that is null leaves both items and text untouched.
            if (selectionComboBox.Items == null)
            {
                return;
            }

            selectionComboBox.Items.Clear();
            selectionComboBox.Text = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.DefaultSearchCellText;
        }

        private void Model_CellChanged()
        {
            // The list rebuild goes through DispatchOnUIThread, like the LoggedIn handler.
            model.DispatchOnUIThread(UpdateItemsControlList);
        }

        /// <summary>
        /// Updates all items in combobox, adds new items and sort them.
        /// </summary>
        private void UpdateItemsControlList()
        {
            // Rebuilds from scratch: clear, stop if there is no project, add that project's cells,
            // then reselect the model's current cell if one is set.
            ClearComboBox();

            if (model.CurrentProject == null)
            {
                return;
            }

            selectionComboBox.AddCellItems(model.CurrentProject.Id);

            if(model.CurrentCellId != null)
            {
                SelectItemById(model.CurrentCellId);
            }
        }

        private void SelectItemById(string id)
        {
            // When the id is not among the combo box items, the push item is hidden so data cannot
            // be pushed to a cell that is not listed.
            bool isItemFound = selectionComboBox.SelectCellById(itemPushData, id);
            if(!isItemFound)
            {
                itemPushData.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Creates new cell on client.
        /// Added new cell to combobox.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        private void CreateNewCell(string name, string description)
        {
            // Blank or whitespace-only names only raise a warning; no SDK call is made.
            if(string.IsNullOrWhiteSpace(name))
            {
                model.Warning(Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.EmptyKeyWarning, false);
                return;
            }

            try
            {
                // The document name is set before the cell is created in the project's data table.
                ZeroTouchCoreWrapper.SetDocumentName();

                // The cell is created with an empty stream as content and the given name and
                // description as its client metadata label and description.
                Evnolio.SDK.DataTableAPI.CellInfo newInfo = model.CurrentProject.DataTable.CreateCell(System.IO.Stream.Null, new Evnolio.SDK.DataTableAPI.ClientMetadata {Label = name, Description = description});

                CellControl newControl = new CellControl(newInfo);
                selectionComboBox.Items.Add(newControl);

                // Setting SelectedItem raises SelectionChanged, which stores the new cell's id on
                // the model and marks the node modified.
                selectionComboBox.SelectedItem = newControl;
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and its message shown as a node warning; the
                // combo box is left unchanged.
                Logger.Error(ex);
                model.Warning(ex.Message, false);
            }
        }

        #endregion

        #region ComboBox Cell events

        private void SelectionComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Removes keyboard focus so the editable text stops taking input, then shows the
            // selected cell's label, or the default text when nothing is selected.
            System.Windows.Input.Keyboard.ClearFocus();
            CellControl cellControl = selectionComboBox.SelectedItem as CellControl;
            selectionComboBox.Text = cellControl != null
                ? cellControl.CellInfo.ClientMetadata.Label
                : Properties.Resources.DefaultSearchCellText;
        }

        private void TBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every change of the editable text, so the cell list is re-filtered per
            // keystroke.
            selectionComboBox.UpdateCellsFilter();
        }

        private void SelectionComboBox_DropDownOpened(object sender, EventArgs e)
        {
            selectionComboBox.Items.OfType<ProjectControl>().Select(x=> { x.Visibility = Visibility.Visible;
                                                                          return x.Visibility; });
        }

        private void SelectionComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Default text first, then overwritten with the selected cell's label if there is a
            // selection.
            selectionComboBox.Text = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.DefaultSearchCellText;

            if(selectionComboBox.SelectedItem != null)
            {
                CellControl cellControl = selectionComboBox.SelectedItem as CellControl;
                selectionComboBox.Text = cellControl.CellInfo.ClientMetadata.Label;
            }
        }

        private void SelectionComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box opens the list and restores the model's filter text, so the list
            // reopens filtered as before.
            selectionComboBox.IsDropDownOpen = true;
            selectionComboBox.SetFilterText(model.Filter);
        }

        private void SelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CellControl cellControl = selectionComboBox.SelectedItem as CellControl;
            if (cellControl != null)
            {
                // The special "create new" entry makes a cell whose label is the text
                // GetTextInQuotes extracts from its ItemName; the return keeps that entry's data
                // out of CurrentCellId.
                if (cellControl.IsCreateNewItem)
                {
                    var newKey = SDK.UI.Utils.GetTextInQuotes(cellControl.ItemName);
                    CreateNewCell(newKey, string.Empty);
                    return;
                }

                // The comparison skips OnNodeModified when the same cell is selected again, for
                // example when UpdateItemsControlList reselects the current id.
                if(cellControl.CellInfo.CellId != model.CurrentCellId)
                { 
                    model.CurrentCellId = cellControl.CellInfo.CellId;
                    model.OnNodeModified(true);
                }
            }
        }

        #endregion

        #region buttons click events

        /// <summary>
        /// Creates form to create cell
        /// </summary>
        private void CreateCellButton_Click(object sender, EventArgs e)
        {
            // Disposed once answered.
            using (CreateCellForm createForm = new CreateCellForm())
            {
                // A Windows Forms dialog; any result other than OK creates nothing.
                if(createForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                CreateNewCell(createForm.CellName, createForm.CellDescription);
            }
        }

        #endregion 

        /// <summary>
        /// Draws UI for every change of project in node.
        /// </summary>
        private void Model_ProjectChanged(object sender, EventArgs e)
        {
            // The project id arrives as the event sender; null or empty means the node has no
            // project, so the list is cleared and creation controls are disabled.
            var projectId = sender as string;
            if (String.IsNullOrEmpty(projectId))
            {
                ClearComboBox();
                itemNewKey.Visibility = Visibility.Collapsed;
                itemPushData.Visibility = Visibility.Collapsed;
                createCellButton.IsEnabled = false;
                return;
            }

            itemNewKey.Visibility = Visibility.Visible;
            createCellButton.IsEnabled = true;
            // UpdateItemsControlList already reselects a non-null CurrentCellId, so the check
            // below repeats that selection for any non-empty id.
            UpdateItemsControlList();

            if (!string.IsNullOrEmpty(model.CurrentCellId))
            {
                SelectItemById(model.CurrentCellId);
            }

            // LoadedKeyId is applied once: if the project's cells contain it, it is selected and
            // made current, then cleared so later project changes do not apply it again; an id not
            // found is kept.
            if (!String.IsNullOrEmpty(model.LoadedKeyId) && model.CurrentProject != null)
            {
                var cells = SDKHolder.Instance.GetProjectCells(model.CurrentProject.Id);
                var cell = cells.FirstOrDefault(k => k.Cell.CellId == model.LoadedKeyId);

                if (cell != null)
                {
                    SelectItemById(model.LoadedKeyId);
                    model.CurrentCellId = model.LoadedKeyId;
                    model.LoadedKeyId = string.Empty;
                }
            }

            if (selectionComboBox.IsDropDownOpen)
            {
                // Only an open drop-down gets the filter text written back; the selection is
                // matched to the filter in every case.
                selectionComboBox.SetFilterText(model.Filter);
            }

            selectionComboBox.SelectCellByFilter(model.Filter);
        }

        private void Model_FilterChanged(object sender, EventArgs e)
        {
            // A filter change only reselects a cell; the list itself is not rebuilt.
            selectionComboBox.SelectCellByFilter(model.Filter);
        }
        #region Right-click menus

        /// <summary>
        ///     Creates new menu in node's main context menu. 
        /// </summary>
        private void CreateContextMenu()
        {
            // Push data to cell in Evnolio
            itemPushData = new MenuItem()
            {
                Header = "Push Data",
                Visibility = Visibility.Collapsed
            };

            // Appended to the node's existing context menu, after Dynamo's own entries.
            nodeView.MainContextMenu.Items.Add(itemPushData);

            // New cell item
            TextBox newKeyTextBox = new TextBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Text = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.CreateKey,
                Width = itemWidth
            };

            itemNewKey = new MenuItem()
            {
                Header = newKeyTextBox,
                Visibility = Visibility.Collapsed
            };

            nodeView.MainContextMenu.Items.Add(itemNewKey);

            // Create Log In/Out button
            logLabel = new MenuItem
            {
                Header = SDKHolder.Instance.IsLoggedIn
                    ? Properties.Resources.LabelLogOut
                    : Properties.Resources.LabelLogIn
            };

            logLabel.Click += LogButton_Click;

            nodeView.MainContextMenu.Items.Add(logLabel);

            #region Events

            newKeyTextBox.KeyDown += NewCellTextBox_KeyDown;
            newKeyTextBox.GotFocus += TextBox_GotFocus;
            // Closing the menu puts the prompt text back in the new-key box; focusing the box
            // clears it, so typing always starts from empty.
            nodeView.MainContextMenu.Closed += MainContextMenu_Closed;

            itemPushData.Click += PushData;
            // Double-clicking the node has the same effect as the Push Data menu item.
            nodeView.MouseDoubleClick += PushData;

            #endregion
        }

        #endregion

        #region events

        /// <summary>
        ///     Sets base text on main context menu close
        /// </summary>
        private void MainContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            TextBox box = itemNewKey.Header as TextBox;

            if (box != null)
            {
                box.Text = Evnolio.Dynamo.NodeModelsWpf.Properties.Resources.CreateKey;
            }
        }

        /// <summary>
        ///     Sets empty text 
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            if (tBox != null)
            {
                tBox.Text = string.Empty;
            }
        }

        /// <summary>
        ///     Creates new cell from text in textBox
        /// </summary>
        private void NewCellTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            // Only the Return key creates a cell, and only when the model has a project, since
            // CreateNewCell uses CurrentProject.
            if (e.Key == System.Windows.Input.Key.Return && tBox != null && model.CurrentProject != null)
            {
                CreateNewCell(tBox.Text, string.Empty);
            }
        }

        /// <summary>
        ///     Enables push data geometry to current cell value
        /// </summary>
        private void PushData(object sender, EventArgs e)
        {
            // Only sets the flag and marks the node modified.
            model.PushData = true;
            model.OnNodeModified(true);
        }

        /// <summary>
        ///     Logs out when logged in, otherwise logs in
        /// </summary>
        private void LogButton_Click(object sender, RoutedEventArgs e)
        {
            if(SDKHolder.Instance.IsLoggedIn)
            {
                SDKHolder.Instance.LogOut();
            }
            else
            {
                SDKHolder.Instance.LogIn();
            }
        }

        private void ToEvnolioNodeModel_PortDisconnected(PortModel port)
        {
            // Disconnecting port 1 returns the node to cell-selection mode; disconnecting port 0
            // drops the project and disables every creation and push control.
            if(port.Index == 1)
            {
                model.CurrentMode = Mode.SelectCell;
            }

            if(port.Index == 0)
            {
                model.CurrentProject = null;
                itemNewKey.Visibility = Visibility.Collapsed;
                itemPushData.Visibility = Visibility.Collapsed;
                createCellButton.IsEnabled = false;
                ClearComboBox();
            }
        }

        #endregion
    }
}
