using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dynamo.Controls;
using Dynamo.Wpf;
using Evnolio.Dynamo.NodeModels;
using Evnolio.Dynamo.NodeModelsWpf.Properties;
using Evnolio.SDK.UI.Controls;

namespace Evnolio.Dynamo.NodeModelsWpf
{
    /// <summary>
    /// View of the Project node: a combo box of the signed-in user's projects, whose choice is the node's
    /// project, and the Log In/Out menu item.
    /// </summary>
    public class ProjectsNodeViewCustomization : INodeViewCustomization<ProjectsNodeModel>
    {
        private ProjectsNodeModel model;
        private ComboBox projectComboBox;
        private MenuItem logLabel;

        public void CustomizeView(ProjectsNodeModel model, NodeView nodeView)
        {
            this.model = model;
            projectComboBox = new ComboBox { Width = 145, VerticalAlignment = VerticalAlignment.Center };
            projectComboBox.SelectionChanged += ProjectComboBox_SelectionChanged;
            nodeView.inputGrid.Children.Add(projectComboBox);

            logLabel = new MenuItem();
            logLabel.Click += (sender, e) => (SDKHolder.Instance.IsLoggedIn ? (Action)SDKHolder.Instance.LogOut : SDKHolder.Instance.LogIn)();
            nodeView.MainContextMenu.Items.Add(logLabel);

            SDKHolder.Instance.LoggedIn += LoggedIn;
            SDKHolder.Instance.LoggedOut += LoggedOut;
            model.FilterChanged += Model_FilterChanged;
            ShowSession();
        }

        public void Dispose()
        {
            SDKHolder.Instance.LoggedIn -= LoggedIn;
            SDKHolder.Instance.LoggedOut -= LoggedOut;
            model.FilterChanged -= Model_FilterChanged;
        }

        /// <summary>
        /// As the key views select the key the filter input names, this view selects the project it names.
        /// </summary>
        private void Model_FilterChanged(object sender, EventArgs e)
        {
            var named = projectComboBox.Items.OfType<ProjectControl>().FirstOrDefault(p => string.Equals(p.Project.Name, model.Filter, StringComparison.OrdinalIgnoreCase));
            if (named != null)
            {
                projectComboBox.SelectedItem = named;
            }
        }

        /// <summary>
        /// LoggedIn may come off the UI thread; the node asks for the user's projects again and re-runs.
        /// </summary>
        private void LoggedIn()
        {
            model.DispatchOnUIThread(() =>
            {
                model.RefreshNode();
                model.ClearRuntimeError();
                ShowSession();
                model.OnNodeModified(true);
            });
        }

        private void LoggedOut()
        {
            model.CurrentProject = null;
            ShowSession();
            model.OnNodeModified(true);
        }

        /// <summary>
        /// Lists the user's projects (none when signed out, with a warning) and chooses the node's project, or
        /// else the one a loaded graph named.
        /// </summary>
        private void ShowSession()
        {
            var loggedIn = SDKHolder.Instance.IsLoggedIn;
            logLabel.Header = loggedIn ? Resources.LabelLogOut : Resources.LabelLogIn;
            projectComboBox.IsEnabled = loggedIn;
            projectComboBox.Items.Clear();
            if (!loggedIn)
            {
                model.Warning(Resources.LogInMessage, true);
                return;
            }
            foreach (var project in SDKHolder.Instance.Projects)
            {
                projectComboBox.Items.Add(new ProjectControl(project));
            }
            var id = model.CurrentProject != null ? model.CurrentProject.Id : model.LoadedProjectId;
            projectComboBox.SelectedItem = projectComboBox.Items.OfType<ProjectControl>().FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// A project other than the node's becomes its project and the graph re-runs; a loaded graph's project
        /// is chosen only once.
        /// </summary>
        private void ProjectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var choice = projectComboBox.SelectedItem as ProjectControl;
            if (choice == null || (model.CurrentProject != null && model.CurrentProject.Id == choice.Id))
            {
                return;
            }
            model.CurrentProject = choice.Project;
            model.LoadedProjectId = string.Empty;
            model.OnNodeModified(true);
        }
    }
}
