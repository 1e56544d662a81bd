/*
 * Defines a Dynamo node that outputs the cells of one Evnolio project by compiling a call to
 * ZeroTouchCoreWrapper.GetProjectCells with its Filter input, a random GUID renewed on each
 * modification, its own GUID and the current project id. On construction it checks the plugin
 * version, logs in if needed and refreshes the project list. It then registers UpdateModelValue
 * under its GUID so runtime code can push warnings and filter text. Setting CurrentProject
 * subscribes to that project's data table. Notifications other than cell updates rebuild the
 * sorted cell list held by SDKHolder, and cell creation or deletion also re-executes the node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Evnolio.SDK;
using Evnolio.SDK.Account;
using Dynamo.Utilities;
using Evnolio.SDK.DataTableAPI;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO.IsolatedStorage;
using Evnolio.SDK.Types;
using System.Linq;
using Evnolio.SDK.Exceptions;
using Evnolio.Logger;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Dynamo.NodeModels.Properties;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;

namespace Evnolio.Dynamo.NodeModels
{
    /// <summary>
    /// Node that outputs available Evnolio projects for signed in Account
    /// </summary>
    [NodeName("Evnolio Project")]
    [IsDesignScriptCompatible]
    [NodeDescription(nameof(Descriptions.EvnolioProject), typeof(Descriptions))]
    [AlsoKnownAs("Evnolio.Dynamo.NodeModels")]
    [NodeCategory("Evnolio")]
    public class ProjectsNodeModel : NodeModel
    {
        /// <summary>
        /// Filter is the node's only input, at index 0.
        /// </summary>
        private const int indexFilterPort = 0;
        private string nodeId;
        /// <summary>
        /// Written only by ManageSubscription; the CurrentProject setter routes through it.
        /// </summary>
        private Project currentProject;
        /// <summary>
        /// Passed into the compiled call and replaced in OnNodeModified, so the call's arguments
        /// change after each modification.
        /// </summary>
        private string randomGuid;
        private string filter;

        private static ILogger Logger = LogHelper.GetLogger("Evnolio.Dynamo");

        public event EventHandler FilterChanged;

        public ProjectsNodeModel()
        {
            Logger.Info("EvnolioProjects|Creating");
            // The version check runs every time a node is constructed.
            SDKHolder.Instance.CheckPluginVersion();

            InPortData.Add(new PortData(Descriptions.FilterPortName, Descriptions.FilterPortDescription));
            OutPortData.Add(new PortData(Descriptions.KeysPortName, Descriptions.EvnolioProjectKeys));
            LoadedProjectId = string.Empty;
            filter = string.Empty;
            RegisterAllPorts();
            // Runs before nodeId is set and the callback is registered.
            RefreshNode();

            nodeId = GUID.ToString();
            randomGuid = Guid.NewGuid().ToString();
            PropertyChanged += ProjectsNodeModel_PropertyChanged;
            // FromEvnolio nodes find this node's project through their Keys connection; this entry
            // lets runtime code push warnings and filter text.
            ZeroTouchCoreWrapper.UpdateModelValueDictionary.Add(nodeId, UpdateModelValue);
        }

        /// <summary>
        /// Subscribed Project
        /// </summary>
        public Project CurrentProject { get => currentProject; set => ManageSubscription(value); }
        /// <summary>
        /// Set by DeserializeCore from the saved ProjectId; this class never uses it to set
        /// CurrentProject.
        /// </summary>
        public string LoadedProjectId { get; set; }

        public string Filter
        {
            get => filter;
            set
            {
                if (filter == value) return;

                filter = value;
                if (FilterChanged != null)
                {
                    DispatchOnUIThread(() => FilterChanged(this, EventArgs.Empty));
                }
            }
        }

        /// <summary>
        /// Query server for updated info abount projects
        /// </summary>
        public void RefreshNode()
        {
            // A login prompt is attempted first, and the method returns if the account is still
            // not logged in afterwards.
            if (SDKHolder.Instance.IsLoginPromptRequired)
            {
                SDKHolder.Instance.LogIn();
            }

            if (!SDKHolder.Instance.IsLoggedIn)
            {
                return; // show build in message "You are not logged in. Click here to Log in."
            }

            try
            {
                SDKHolder.Instance.UpdateProjects();
            }
            catch (Exception e)
            {
                // Only these two exception types are shown on the node as warnings, while every
                // failure is logged.
                if (e is UnathorizedException || e is EvnolioException)
                {
                    Warning(e.Message, false);
                }
                Logger.Error(e);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            ManageSubscription(null);
            // The callback entry is removed whenever present, without checking the workspace for
            // another node with the same GUID.
            if (ZeroTouchCoreWrapper.UpdateModelValueDictionary.Keys.Contains(nodeId))
                ZeroTouchCoreWrapper.UpdateModelValueDictionary.Remove(nodeId);
        }

        /// <summary>
        /// Serialize NodeModel as XML
        /// </summary>
        /// <param name="element">Containing node</param>
        /// <param name="context">Context</param>
        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);
            // Without a project no ProjectId element is written, so loading leaves LoadedProjectId
            // empty.
            if (CurrentProject == null) return;

            XmlElement projectId = element.OwnerDocument.CreateElement("ProjectId");
            projectId.InnerText = CurrentProject.Id;
            element.AppendChild(projectId);
        }

        /// <summary>
        /// Deserialize node model from XML
        /// </summary>
        /// <param name="nodeElement">Containing node</param>
        /// <param name="context">Context</param>
        protected override void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            XmlElement projectId = nodeElement["ProjectId"];
            if (projectId != null)
            {
                // An empty ProjectId element is stored as an empty string.
                LoadedProjectId = projectId.InnerText;
            }
        }

        public override void OnNodeModified(bool forceExecute = false)
        {
            randomGuid = Guid.NewGuid().ToString();
            base.OnNodeModified(forceExecute);
        }

        /// <summary>
        /// Invalid input ports give a null output; otherwise the keys of CurrentProject. An
        /// unconnected Filter passes an empty string.
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // Only the Filter port is validated. The four arguments go in order: filter,
            // randomGuid, GUID, project id.
            var keys = !InputPortsValid() ? AstFactory.BuildNullNode() : AstFactory.BuildFunctionCall(
                new Func<string, string, string, string, IEnumerable<CellWrapper>>(ZeroTouchCoreWrapper.GetProjectCells),
                new List<AssociativeNode>
                {
                    inputAstNodes[indexFilterPort] ?? AstFactory.BuildStringNode(string.Empty),
                    AstFactory.BuildStringNode(randomGuid), AstFactory.BuildStringNode(GUID.ToString()),
                    AstFactory.BuildStringNode(CurrentProject?.Id)
                });
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), keys) };
        }

        public void ManageSubscription(Project newProject)
        {
            // Setting a project with the same id as the current one is a no-op, so the existing
            // handlers and project object are kept.
            if (CurrentProject != null && newProject != null && CurrentProject.Id == newProject.Id)
            {
                return;
            }

            if (CurrentProject != null)
            {
                CurrentProject.DataTable.OnNotification -= this.OnNotification;
                CurrentProject.DataTable.OnError -= this.OnError;
            }

            if (newProject == null)
            {
                // Handlers are already detached, so a null project leaves the node with no
                // subscription.
                currentProject = null;
                return;
            }

            // If Subscribe fails, the old handlers are already detached, so the node is left on no
            // project and choosing one again subscribes again.
            try
            {
                SDKHolder.Instance.Subscribe(newProject);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to Subscribe for project {0}. Details: {1}.", newProject.Name, ex);
                currentProject = null;
                return;
            }

            currentProject = newProject;
            newProject.DataTable.OnNotification += this.OnNotification;
            newProject.DataTable.OnError += this.OnError;
        }

        public void UpdateModelValue(ModelProperty property, string value)
        {
            // Only Warning and Filter are handled; other properties pushed to this node are
            // ignored.
            switch (property)
            {
                case ModelProperty.Warning:
                    if (string.IsNullOrEmpty(value))
                        ClearRuntimeError();
                    else
                        DispatchOnUIThread(() => Warning(value, true));
                    break;
                case ModelProperty.Filter:
                    Filter = value;
                    break;
            }
        }

        private void ProjectsNodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Resources.GuidPropertyName)
            {
                // The entry is removed under the old id before nodeId is updated to the new GUID.
                ZeroTouchCoreWrapper.UpdateModelValueDictionary.Remove(nodeId);
                nodeId = GUID.ToString();
                ZeroTouchCoreWrapper.UpdateModelValueDictionary[nodeId] = UpdateModelValue;
            }
        }

        /// <summary>
        /// Subscriber for Data Notification
        /// </summary>
        /// <param name="sender">Source data table</param>
        /// <param name="e">Notification object</param>
        private void OnNotification(object sender, NotificationEventArgs e)
        {
            // The sender is the data table that raised the event and is read directly for its
            // cells.
            DataTable incomingTable = sender as DataTable;

            // Cell updates are left to FromEvnolio nodes. Every other event rebuilds the project's
            // cell list.
            if (CurrentProject == null || e.Notification.CellEvent.Type == NotificationType.CellUpdate) return;

            // Cells are ordered by last modification, newest first: a cell modified at 12:00 comes
            // before one modified at 10:00.
            var sortedCells = incomingTable.Cells.Select(c => new CellWrapper(CurrentProject, c))
                .OrderByDescending(el => el.Cell.Metadata.Modify.GetDate()).ToList();

            SDKHolder.Instance.SetProjectCells(CurrentProject, sortedCells);

            // Other events, such as UpdateIds, only refresh the stored list; creating or deleting
            // a cell also forces the node to re-execute.
            if (e.Notification.CellEvent.Type == NotificationType.CellCreate ||
                e.Notification.CellEvent.Type == NotificationType.CellDelete)
            {
                OnNodeModified(true);
            }
        }

        /// <summary>
        /// Subscriber for Server side errors
        /// </summary>
        /// <param name="sender">Always null</param>
        /// <param name="e">Error</param>
        private void OnError(object sender, ErrorEventArgs e)
        {
            Logger.Error("OnError", e.Error);
            Warning(e.Error.Message, false);
        }

        /// <summary>
        /// Validates input ports when node creating and when have any changes inside
        /// </summary>
        private bool InputPortsValid()
        {
            // On invalid filter input the warning stays and false is returned; otherwise runtime
            // errors are cleared.
            if (!Utils.ValidateFilterInput(this, indexFilterPort))
            {
                Warning(Resources.InvalidFilterInput, true);
                return false;
            }

            ClearRuntimeError();
            return true;
        }
    }
}
