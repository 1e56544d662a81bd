/*
 * Defines a Dynamo node that reads Evnolio cell content. Its Keys, Mode and Filter inputs are
 * compiled into a call to ZeroTouchCoreWrapper.GetFromEvnolioData, together with the node's GUID,
 * a random GUID renewed on each modification and the remembered cell id. The node registers
 * UpdateModelValue in ZeroTouchCoreWrapper.UpdateModelValueDictionary under its GUID, so runtime
 * code can push back the project, warnings, mode, filter and the last value JSON. Picking a
 * project subscribes the node to that project's data table. In Stream mode, an update to the
 * tracked cell marks the node for a pull and forces re-execution, and the cell id and last value
 * are saved to the workspace XML and read back on load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.IO;
using ProtoCore;
using ProtoCore.AST.AssociativeAST;
using Dynamo.Utilities;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using ProtoCore.Mirror;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;
using Evnolio.SDK;
using Evnolio.Logger;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Dynamo.NodeModels.Properties;
using Dynamo.Graph.Nodes.CustomNodes;
using Dynamo.ViewModels;
using Dynamo.Configuration;
using CoreNodeModels.Input;
using Function = Dynamo.Graph.Nodes.CustomNodes.Function;
using Dynamo.Graph;
using Dynamo.Models;
using Symbol = Dynamo.Graph.Nodes.CustomNodes.Symbol;
using ErrorEventArgs = Evnolio.SDK.DataTableAPI.ErrorEventArgs;

namespace Evnolio.Dynamo.NodeModels
{
    /// <summary>
    /// Node that outputs Cell content based on Cell Id and passed mode
    /// </summary>
    [NodeName("Receive from Evnolio")]
    [NodeDescription(nameof(Descriptions.FromEvnolio), typeof(Descriptions))]
    [IsDesignScriptCompatible]
    [AlsoKnownAs("Evnolio.Dynamo.NodeModels")]
    [NodeCategory("Evnolio")]
    public class FromEvnolioNodeModel : NodeModel
    {
        /// <summary>
        /// Port indexes must follow the order in which the constructor adds InPortData: Keys, then
        /// Mode, then Filter.
        /// </summary>
        private const int indexCellsPort = 0;
        private const int indexModePort = 1;
        private const int indexFilterPort = 2;
        /// <summary>
        /// Holds the GUID this node is registered under; Dispose and the GUID-change handler use it
        /// to find the old dictionary entries.
        /// </summary>
        private string nodeId;
        /// <summary>
        /// Passed as a string constant into the compiled call and replaced in OnNodeModified, so
        /// the call's arguments differ after every modification.
        /// </summary>
        private string randomGuid;
        /// <summary>
        /// Backing field for ValueJson; its setter also mirrors each value into
        /// SDKHolder.Instance.GuidsValueJson.
        /// </summary>
        private string valueJson;

        /// <summary>
        /// Shared by every FromEvnolio node instance, so log lines from all nodes land under the
        /// same logger name.
        /// </summary>
        private static ILogger Logger = LogHelper.GetLogger("Evnolio.Dynamo");

        /// <summary>
        /// ProjectChanged is raised with the project id string as its sender, not the node.
        /// </summary>
        public event EventHandler ProjectChanged;
        public event EventHandler FilterChanged;

        public FromEvnolioNodeModel()
        {
            Logger.Info("FromEvnolio|Creating");
            InPortData.Add(new PortData("Keys", Descriptions.FromEvnolioKeys));
            // The default string is the name of Mode.Key, so an unconnected Mode port evaluates as
            // Key mode.
            InPortData.Add(new PortData("Mode", Descriptions.FromEvnolioMode, AstFactory.BuildStringNode(Mode.Key.ToString())));
            InPortData.Add(new PortData(Descriptions.FilterPortName, Descriptions.FilterPortDescription));
            OutPortData.Add(new PortData("Value", Descriptions.FromEvnolioValue));
            // Must run after every PortData is added; the InPorts lookup below depends on the
            // ports it creates.
            RegisterAllPorts();

            CurrentCellId = string.Empty;
            ValueJson = string.Empty;
            nodeId = GUID.ToString();
            randomGuid = Guid.NewGuid().ToString();
            LoadedKeyId = string.Empty;
            InPorts[indexModePort].UsingDefaultValue = true;
            filter = string.Empty;
            this.PropertyChanged += FromEvnolioNodeModel_PropertyChanged;

            // Registers this node's callback under its GUID; FromEvnolioNodeModel_PropertyChanged
            // moves the entry if the GUID changes later.
            ZeroTouchCoreWrapper.UpdateModelValueDictionary.Add(GUID.ToString(), this.UpdateModelValue);
        }

        /// <summary>
        /// Current to Evnolio Cell Id
        /// </summary>
        public string CurrentCellId
        {
            get;
            set;
        }

        public Mode CurrentMode
        {
            get;
            set;
        }

        public Project CurrentProject
        {
            get;
            set;
        }
        public string LoadedKeyId
        {
            get;
            set;
        }
        public bool PullData
        {
            get;
            set;
        }

        public string ValueJson
        {
            get => valueJson;
            set
            {
                // The shared map is keyed by the current GUID, not by nodeId, and it is written
                // before the local field.
                SDKHolder.Instance.GuidsValueJson[GUID.ToString()] = value;
                valueJson = value;
            }
        }

        public DynamoViewModel DynamoView
        {
            get;
            set;
        }

        public string Filter
        {
            get => filter;
            set
            {
                // Assigning the same text again does nothing and raises no FilterChanged.
                if (filter == value) return;

                filter = value;
                if (FilterChanged != null)
                {
                    DispatchOnUIThread(() => FilterChanged(this, EventArgs.Empty));
                }
            }
        }

        /// <summary>
        /// Invoked from OnNotification when an UpdateIds notification arrives, if a handler is set.
        /// </summary>
        public Action CellChanged;
        private string filter;

        public void UpdateModelValue(ModelProperty property, string value)
        {
            // While Keys is unconnected, every pushed property is ignored, warnings and mode
            // included.
            if (!HasConnectedInput(indexCellsPort))
                return;

            switch (property)
            {
                case ModelProperty.Project:
                    // First() cannot fail here because the Keys port was just checked for a
                    // connection. An upstream ProjectsNodeModel with a current project overrides
                    // the pushed value with its own project id.
                    ProjectsNodeModel projectNode = InPorts[indexCellsPort].Connectors.First().Start.Owner as ProjectsNodeModel;
                    if (projectNode != null && projectNode.CurrentProject != null)
                    {
                        value = projectNode.CurrentProject.Id;
                    }
                    // Returns when there is no id and nothing is subscribed. An id that matches no
                    // project in SDKHolder.Instance.Projects yields null, and ManageSubscription
                    // then drops the current subscription.
                    if (string.IsNullOrEmpty(value) && CurrentProject == null) return;

                    Project newProject = SDKHolder.Instance.Projects.FirstOrDefault(p => p.Id == value);
                    ManageSubscription(newProject);

                    // Raised whatever ManageSubscription did, even if subscribing failed.
                    DispatchOnUIThread(() => ProjectChanged?.Invoke(value, EventArgs.Empty));
                    break;

                case ModelProperty.Warning:
                    if (string.IsNullOrEmpty(value))
                        ClearRuntimeError();
                    else
                        DispatchOnUIThread(() => Warning(value, true));
                    break;

                case ModelProperty.FromEvnolioValueJson:
                    ValueJson = value;
                    break;
                case ModelProperty.Mode:
                    // A string that does not parse to a Mode leaves CurrentMode unchanged.
                    if (Enum.TryParse(value, out Mode mode))
                        CurrentMode = mode;
                    break;
                case ModelProperty.Filter:
                    Filter = value;
                    break;
            }
        }

        public override void OnNodeModified(bool forceExecute = false)
        {
            // The new GUID is set before the base call, so any AST rebuilt because of this
            // modification already carries it.
            randomGuid = Guid.NewGuid().ToString();
            base.OnNodeModified(forceExecute);
        }

        /// <summary>
        /// Invalid input ports or unconnected Keys give a null output, as for a partially applied
        /// node; otherwise the value of CurrentCellId. An unconnected Filter passes an empty string.
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // IsInputPortsValid runs first, even when Keys is unconnected, so its warnings or
            // error clearing always happen. The six arguments go in order: keys, mode, filter,
            // randomGuid, CurrentCellId, GUID.
            var value = !IsInputPortsValid() || inputAstNodes[indexCellsPort] == null ? AstFactory.BuildNullNode() : AstFactory.BuildFunctionCall(
                new Func<IEnumerable<CellWrapper>, string, string, string, string, string, object>(ZeroTouchCoreWrapper.GetFromEvnolioData),
                new List<AssociativeNode>
                {
                    inputAstNodes[indexCellsPort], inputAstNodes[indexModePort],
                    inputAstNodes[indexFilterPort] ?? AstFactory.BuildStringNode(string.Empty), AstFactory.BuildStringNode(randomGuid),
                    AstFactory.BuildStringNode(CurrentCellId), AstFactory.BuildStringNode(GUID.ToString())
                });
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), value) };
        }


        /// <summary>
        /// After the base dispose, this node's handlers leave the project's data table; shared
        /// entries are kept if a node with the same GUID still exists in the current workspace.
        /// Removing them then would cut off that live node's value and callback.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Detaches this node's handlers from its project's data table and clears
            // CurrentProject.
            ManageSubscription(null);
            var nodes = ZeroTouchCoreWrapper.GetCurrentWorkspaceNodes().OfType<FromEvnolioNodeModel>();
            if (nodes.Any(el => el.GUID.ToString() == nodeId))
                return;

            SDKHolder.Instance.GuidsValueJson.Remove(nodeId);
            if (ZeroTouchCoreWrapper.UpdateModelValueDictionary.Keys.Contains(nodeId))
                ZeroTouchCoreWrapper.UpdateModelValueDictionary.Remove(nodeId);
        }

        /// <summary>
        /// Subscribe for Data Notification for new Evnolio Project
        /// </summary>
        /// <param name="newProject">New Project</param>
        private void ManageSubscription(Project newProject)
        {
            if (CurrentProject != null)
            {
                // Old handlers are removed before anything else, so the node never listens to two
                // data tables.
                CurrentProject.DataTable.OnNotification -= this.OnNotification;
                CurrentProject.DataTable.OnError -= this.OnError;
            }

            if (newProject == null)
            {
                CurrentProject = null;
                return;
            }

            try
            {
                SDKHolder.Instance.Subscribe(newProject);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to Subscribe for project {0}. Details: {1}.", newProject.Name, ex);
                return;
            }

            // CurrentProject is assigned and handlers attached only after Subscribe succeeds; on
            // failure the method returns after logging.
            CurrentProject = newProject;
            newProject.DataTable.OnNotification += this.OnNotification;
            newProject.DataTable.OnError += this.OnError;
        }

        /// <summary>
        /// Serialize NodeModel as XML
        /// </summary>
        /// <param name="element">Containing node</param>
        /// <param name="context">Context</param>
        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);
            // Without a cell id nothing is written beyond the base element, and neither is the
            // value.
            if (string.IsNullOrEmpty(CurrentCellId)) return;

            XmlElement cellId = element.OwnerDocument.CreateElement("Key");
            cellId.InnerText = CurrentCellId;
            element.AppendChild(cellId);

            //workaround to store value during serialization - dynamo does not allow it.
            //we need to do additional check here, to avoid saving value if not needed.
            if (string.IsNullOrEmpty(ValueJson)) return;

            // The value is stored only on saves to file, not in other save contexts.
            if (context == SaveContext.File)
            {
                try
                {
                    string currentWorkspaceFileName = DynamoView.Model.CurrentWorkspace.FileName;
                    if (!string.IsNullOrEmpty(currentWorkspaceFileName))
                    {
                        // When the Workspace element's file path names a different file from the
                        // current workspace, the Key is kept but the Value is not written.
                        var workSpaceNode = element.OwnerDocument.GetElementsByTagName(
                            "Workspace").OfType<XmlNode>().FirstOrDefault(el => el.Attributes != null);

                        if (workSpaceNode != null)
                        {
                            var xmlFilePath = workSpaceNode.Attributes.GetNamedItem(Configurations.FilePathAttribName)
                                .Value;

                            if (!string.IsNullOrEmpty(xmlFilePath) && !Path.GetFullPath(xmlFilePath).Equals(
                                Path.GetFullPath(currentWorkspaceFileName), StringComparison.CurrentCultureIgnoreCase))
                            {
                                return;
                            }
                        }
                    }
                    XmlElement valueJsonElement = element.OwnerDocument.CreateElement("Value");
                    valueJsonElement.InnerText = ValueJson;
                    element.AppendChild(valueJsonElement);
                }
                catch (Exception ex)
                {
                    // Any failure while writing the value is logged and the save goes on; the Key
                    // element has already been appended by then.
                    Logger.Error("Error serializing output value: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Deserialize node model from XML
        /// </summary>
        /// <param name="nodeElement">Containing node</param>
        /// <param name="context">Context</param>
        protected override void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            XmlElement valueJsonElement = nodeElement["Value"];
            if (valueJsonElement != null)
            {
                // The ValueJson setter also writes the restored text into
                // SDKHolder.Instance.GuidsValueJson under the GUID the node has at this point.
                ValueJson = valueJsonElement.InnerText;
            }

            XmlElement keyNode = nodeElement["Key"];
            // A missing or empty Key leaves LoadedKeyId and CurrentCellId unchanged.
            if (keyNode != null && !string.IsNullOrEmpty(keyNode.InnerText))
            {
                LoadedKeyId = keyNode.InnerText;
                CurrentCellId = keyNode.InnerText;
            }
        }

        /// <summary>
        /// GUID can be reassigned after construction, for example on paste or load. This moves the
        /// callback from the old id to the new one.
        /// </summary>
        void FromEvnolioNodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Resources.GuidPropertyName)
            {
                // The entry is removed under the old id before nodeId changes; the indexer
                // assignment then replaces any entry already under the new id.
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
            // On UpdateIds, CellChanged is invoked when a handler is set.
            if (e.Notification.CellEvent.Type == NotificationType.UpdateIds)
            {
                CellChanged?.Invoke();
            }
            // UpdateIds notifications stop here after the CellChanged call, because only
            // CellUpdate goes further.
            if (e.Notification.CellEvent.Type != NotificationType.CellUpdate) return;
            // Only updates for the cell this node tracks are handled.
            if (string.IsNullOrEmpty(CurrentCellId) || CurrentCellId != e.Notification.CellInfo.CellId) return;

            // In Key mode or any mode other than Stream, cell updates do not re-run the node.
            if (CurrentMode != Mode.Stream) return;
            SDKHolder.Instance.GuidsPullData.Add(GUID.ToString());

            // block ToEvnolio nodes referencing the same Evnolio cell to avoid infinite refresh
            if (DynamoView != null)
            {
                // check and block toEvnolio downstream from fromEvnolio refreshing fromEvnolio causing double refresh
                var containingWorkspace = DynamoView.Model.CustomNodeManager.LoadedWorkspaces.FirstOrDefault(x => x.Nodes.Any(n => n.GUID.ToString() == nodeId));
                if (containingWorkspace != null)
                {

                    // Only ToEvnolio nodes in that workspace whose CurrentCellId matches this
                    // node's cell get BlockNodeRefresh set.
                    var toSiblings = containingWorkspace.Nodes.OfType<ToEvnolioNodeModel>();
                    foreach (var toEvnolio in toSiblings)
                    {
                        if (toEvnolio.CurrentCellId == CurrentCellId)
                        {
                            toEvnolio.BlockNodeRefresh = true;
                        }
                    }
                }

                var currentWorkspace = DynamoView.Model.CurrentWorkspace as HomeWorkspaceModel;
                // In a Manual run workspace the update also shows a persistent warning;
                // OnNodeModified still runs below.
                if (currentWorkspace != null && currentWorkspace.RunSettings.RunType == RunType.Manual)
                {
                    Warning(Resources.KeyUpdateWarning, false);
                    State = ElementState.PersistentWarning;
                }
            }

            // forceExecute is true, so the node is re-executed even though its inputs did not
            // change.
            OnNodeModified(true);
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
        /// <returns>Returns is ports make correct data</returns>
        private bool IsInputPortsValid()
        {
            // Checks run in order Mode, Keys, Filter. The first failure sets its warning and
            // returns false, and only when all pass is the runtime error cleared.
            if (!ValidateMode())
            {
                Warning("Incorrect mode connected", true);
                return false;
            }
            if (!ValidateCells())
            {
                Warning("Expected Evnolio Keys", true);
                return false;
            }

            if (!Utils.ValidateFilterInput(this, indexFilterPort))
            {
                Warning(Resources.InvalidFilterInput, true);
                return false;
            }

            ClearRuntimeError();
            return true;
        }

        private bool ValidateMode()
        {
            if (!HasConnectedInput(indexModePort))
                return true; // it's ok we use a default values

            var modeNode = InPorts[indexModePort].Connectors.First().Start.Owner;
            // Flow-control nodes are accepted without looking at their value.
            if (modeNode is FlowControlNodeModel)
                return true;

            // Apart from flow control, only code blocks, string inputs and custom-node symbols or
            // functions may feed Mode.
            if (!(modeNode is CodeBlockNodeModel) && !(modeNode is StringInput) &&
                !(modeNode is Symbol) && !(modeNode is Function))
                return false;

            var value = modeNode.CachedValue;
            // Before the upstream node has run, there is no cached value to check, so the port
            // counts as valid.
            if (value == null || value.IsNull)
                return true; // can't check. Ok for now.

            var data = value.Data as string;
            if (value.IsCollection || data == null)
                return false;
            // Enum.TryParse is case-sensitive here, so "Stream" passes and "stream" fails.
            return Enum.TryParse(data, out Mode m);
        }

        private bool ValidateCells()
        {
            if (!HasConnectedInput(indexCellsPort))
                return true; // it's ok we use a project with default values

            var cellsNode = InPorts[indexCellsPort].Connectors.First().Start.Owner;
            // Evnolio Project nodes are accepted as a Keys source without looking at their value.
            if (cellsNode is ProjectsNodeModel)
                return true;

            // Unlike Mode, a string input node is not accepted for Keys.
            if (!(cellsNode is CodeBlockNodeModel) && !(cellsNode is Symbol) && !(cellsNode is Function))
                return false;

            var cachedValue = cellsNode.CachedValue;
            if (cachedValue == null || cachedValue.IsNull)
                return true; // can't check. Ok for now.

            // A single value must be a CellWrapper.
            if (!cachedValue.IsCollection)
            {
                var cellData = cachedValue.Data as CellWrapper;
                return cellData != null;
            }

            // A list is valid only when every top-level element holds a CellWrapper; an empty list
            // passes.
            var invalidCellInfo = cachedValue.GetElements().FirstOrDefault(e => !(e.Data is CellWrapper));
            return invalidCellInfo == null;
        }
    }
}
