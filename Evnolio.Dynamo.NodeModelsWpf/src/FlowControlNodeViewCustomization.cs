/*
 * Adds login handling and a two-option mode picker to a flow-control node's view. CustomizeView
 * stores the model and view, passes the Dynamo view model to ZeroTouchCoreWrapper, subscribes to
 * the SDK's login events, builds the controls, and, if no one is logged in, warns on the node and
 * may start a login. A context-menu item logs in or out depending on the current state, and the
 * events keep its header and the node warning in step. Two radio buttons write the chosen Mode
 * back to the model and mark the node modified, and Dispose removes the login handlers.
 */
using System;
using System.Windows.Controls;
using Dynamo.Controls;
using Dynamo.Wpf;
using Evnolio.Dynamo.NodeModels;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Dynamo.NodeModelsWpf.Properties;
using Dynamo.Graph.Nodes;


namespace Evnolio.Dynamo.NodeModelsWpf
{
    public class FlowControlNodeViewCustomization : INodeViewCustomization<FlowControlNodeModel>
    {
        private FlowControlNodeModel model;
        private NodeView nodeView;
        private MenuItem logLabel;
        private RadioButton rBtnOnce;
        private RadioButton rBtnConst;

        public void CustomizeView(FlowControlNodeModel model, NodeView nodeView)
        {
            // Both fields must be set before CreateNodeCustomization, which reads
            // model.CurrentMode and adds controls to nodeView.
            this.model = model;
            this.nodeView = nodeView;
            ZeroTouchCoreWrapper.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
            // SDKHolder.Instance is a shared instance, so these handlers stay attached until
            // Dispose removes them.
            SDKHolder.Instance.LoggedIn += LoggedIn;
            SDKHolder.Instance.LoggedOut += LoggedOut;
            CreateNodeCustomization();
            if (!SDKHolder.Instance.IsLoggedIn)
            {
                // The warning stays on the node until LoggedIn clears the runtime error.
                model.Warning(Resources.LogInMessage, true);
                if (SDKHolder.Instance.IsLoginPromptRequired)
                {
                    SDKHolder.Instance.LogIn();
                }
            }
        }

        public void Dispose()
        {
            SDKHolder.Instance.LoggedIn -= LoggedIn;
            SDKHolder.Instance.LoggedOut -= LoggedOut;
        }

        private void CreateNodeCustomization()
        {
            logLabel = new MenuItem();
            // IsChecked is set here, before CreateTreeViewItem attaches the Checked handler, so
            // the initial state neither runs SelectItemsGroup nor marks the node modified.
            rBtnOnce = new RadioButton
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                IsChecked = model.CurrentMode == Mode.OnlyOnceOnCreation
            };
            rBtnConst = new RadioButton
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                IsChecked = model.CurrentMode == Mode.AlwaysUpToDate
            };

            // The header shows the action that is available now: Log Out when logged in, Log In
            // otherwise.
            logLabel.Header = SDKHolder.Instance.IsLoggedIn ? Resources.LabelLogOut : Resources.LabelLogIn;
            logLabel.Click += LogButton_Click;

            TreeViewItem evnolioDisplay = CreateTreeViewItem(Mode.OnlyOnceOnCreation, rBtnOnce);
            TreeViewItem evnolioRemote = CreateTreeViewItem(Mode.AlwaysUpToDate, rBtnConst);

            TreeView modeTreeView = new TreeView();
            modeTreeView.Items.Add(evnolioDisplay);
            modeTreeView.Items.Add(evnolioRemote);

            nodeView.inputGrid.Children.Add(modeTreeView);

            nodeView.MainContextMenu.Items.Add(logLabel);
        }

        private void LogButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SDKHolder.Instance.IsLoggedIn)
            {
                SDKHolder.Instance.LogOut();
            }
            else
            {
                SDKHolder.Instance.LogIn();
            }
        }

        private void LoggedIn()
        {
            // Both updates go through DispatchOnUIThread because logLabel is a WPF control that
            // may only be changed on the thread that created it.
            model.DispatchOnUIThread(() =>
            {
                model.ClearRuntimeError();
                logLabel.Header = Resources.LabelLogOut;
            });
        }
        private void LoggedOut()
        {
            model.Warning(Resources.LogInMessage , true);
            logLabel.Header = Resources.LabelLogIn;
        }

        /// <summary>
        /// Create TreeViewItem for a mode
        /// </summary>
        /// <param name="mode">The mode shown by the item</param>
        /// <param name="rButton">The radio button that selects the mode</param>
        private TreeViewItem CreateTreeViewItem(Mode mode, RadioButton rButton)
        {
            TreeViewItem evnolioViewItem = new TreeViewItem();
            evnolioViewItem.IsExpanded = true;

            StackPanel treeItemPanel = new StackPanel();
            treeItemPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            Label modeNameLabel = new Label();
            // Several Mode names share each value, so the label names the mode itself, not mode.ToString().
            modeNameLabel.Content = mode == Mode.OnlyOnceOnCreation ? nameof(Mode.OnlyOnceOnCreation) : nameof(Mode.AlwaysUpToDate);

            // Only Checked is handled; unchecking a button runs nothing.
            rButton.Checked += SelectItemsGroup;

            treeItemPanel.Children.Add(rButton);
            treeItemPanel.Children.Add(modeNameLabel);
            evnolioViewItem.Header = treeItemPanel;

            return evnolioViewItem;
        }


        /// <summary>
        /// Single select function: only one item can be selected at all times
        /// </summary>
        /// <param name="sender">The controller with RadioButton type</param>
        private void SelectItemsGroup(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton selectedButton = sender as RadioButton;

            if (selectedButton == null)
                return;

            // Only the two mode buttons are wired to this handler, so any sender other than
            // rBtnOnce is rBtnConst.
            if (rBtnOnce.Equals(selectedButton))
            {
                model.CurrentMode = Mode.OnlyOnceOnCreation;
                // The buttons sit in different StackPanels with no shared GroupName, so WPF won't
                // uncheck the other one; it is cleared by hand here.
                rBtnConst.IsChecked = false;
            }

            else
            {
                model.CurrentMode = Mode.AlwaysUpToDate;
                rBtnOnce.IsChecked = false;
            }

            // Runs after either branch so the graph picks up the new mode.
            model.OnNodeModified(true);
        }
    }
}
