/*
 * A Dynamo node that sends a value to Evnolio cells. It takes Keys, Mode, Value and Filter inputs,
 * and when these validate it compiles a call to ZeroTouchCoreWrapper.ToEvnolio. UpdateModelValue
 * and GetModelValue are registered in ZeroTouchCoreWrapper's dictionaries under the node's GUID
 * string, so code holding that id can report a project id, errors, failures, mode, refresh
 * blocking and a filter mask. A project id drives ManageSubscription, which moves the DataTable
 * notification and error handlers to the chosen project. OnNodeModified renews a token that is
 * baked into each compiled call. The node also observes Revit units, so Export-mode nodes rerun
 * when units change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dynamo.Graph.Nodes;
using Evnolio.Dynamo.NodeModels.Properties;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Logger;
using Evnolio.SDK;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;
using ProtoCore.AST.AssociativeAST;
using ProtoCore.Mirror;
using System.Xml;
using ProtoCore.NameProcessing;
using Dynamo.Graph;
using CoreNodeModels.Input;
using Dynamo.Graph.Nodes.CustomNodes;

namespace Evnolio.Dynamo.NodeModels {
    /// <summary>
    ///     Represents the evnolio node.
    /// </summary>
    [NodeCategory("Evnolio")]
    [NodeDescription("ToEvnolio", typeof(Properties.Descriptions))]
    [IsDesignScriptCompatible]
    [NodeName("Send to Evnolio")]
    [AlsoKnownAs("Evnolio.Dynamo.NodeModels")]
    public class ToEvnolioNodeModel : NodeModel, IUnitObserver {
        #region static members

        private static readonly ILogger Logger = LogHelper.GetLogger("Evnolio.Dynamo");

        #endregion

        /// <summary>
        /// These indices must match the order in which the constructor adds InPortData; reordering
        /// one without the other sends values to the wrong parameters.
        /// </summary>
        private const int indexCellsPort = 0;
        private const int indexModePort = 1;
        private const int indexValuePort = 2;
        private const int indexFilterPort = 3;

        #region constructors

        /// <summary>
        ///     Ctor.
        /// </summary>
        public ToEvnolioNodeModel() {
            Logger.Info("ToEvnolio|Creating");
            InPortData.Add(new PortData("Keys", Descriptions.ToEvnolioKeys));
            // An unconnected Mode port feeds the string of Mode.Import.
            InPortData.Add(new PortData("Mode", Descriptions.ToEvnolioMode,
                AstFactory.BuildStringNode(Mode.Import.ToString())));
            InPortData.Add(new PortData("Value", Descriptions.ToEvnolioValue));
            InPortData.Add(new PortData(Descriptions.FilterPortName, Descriptions.FilterPortDescription));
            // RegisterAllPorts builds InPorts from InPortData, so it has to run before
            // InPorts[indexModePort] is touched below.
            RegisterAllPorts();

            LoadedKeyId = string.Empty;
            CurrentCellId = string.Empty;
            // The id is captured now and re-keyed by the GUID PropertyChanged handler; every
            // registry entry below uses it.
            nodeId = GUID.ToString();
            Filter = string.Empty;
            InPorts[indexModePort].UsingDefaultValue = true;
            PropertyChanged += ToEvnolioNodeModel_PropertyChanged;
            ZeroTouchCoreWrapper.UpdateModelValueDictionary.Add(nodeId, UpdateModelValue);
            ZeroTouchCoreWrapper.GetModelValueDictionary.Add(nodeId, GetModelValue);
            // Once registered here, UnitsChaged is called on unit changes until Dispose
            // unregisters the node.
            RevitUnitsWatcher.RegisterObserver(this);
        }

        #endregion

        #region properties

        public string CurrentCellId { get; set; }

        public Mode CurrentMode { get; set; }

        public Project CurrentProject { get; set; }

        public string LoadedKeyId { get; set; }

        /// <summary>
        /// This is read only when the AST is built, where it becomes a literal; it is cleared on a
        /// Failed report or when a Mode report leaves the ports invalid.
        /// </summary>
        public bool PushData { get; set; }

        /// <summary>
        /// Set through the BlockRefresh callback and read back through GetModelValue.
        /// </summary>
        public bool BlockNodeRefresh { get; set; }

        public string Filter {
            get { return filter; }
            set {
                // Setting an equal value raises nothing.
                if (filter == value) return;
                filter = value;
                // The event is queued for the UI thread only if it has subscribers now; the ?.
                // rechecks, because they may be gone by the time it runs.
                if (FilterChanged == null) return;
                DispatchOnUIThread(() => {
                    FilterChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        #endregion

        #region methods

        public override void Dispose() {
            base.Dispose();
            // This node's handlers leave the project's data table whatever happens to the shared entries.
            ManageSubscription(null);
            // If a node in the current workspace still carries this GUID, the id-keyed callbacks
            // and the units observer stay in place, because they are shared under that key.
            var toEvnolioNodes = ZeroTouchCoreWrapper.GetCurrentWorkspaceNodes().OfType<ToEvnolioNodeModel>();
            if (toEvnolioNodes.Any(el => el.GUID.ToString() == nodeId)) {
                return;
            }

            if (ZeroTouchCoreWrapper.UpdateModelValueDictionary.Keys.Contains(nodeId)) {
                ZeroTouchCoreWrapper.UpdateModelValueDictionary.Remove(nodeId);
            }

            if (ZeroTouchCoreWrapper.GetModelValueDictionary.Keys.Contains(nodeId)) {
                ZeroTouchCoreWrapper.GetModelValueDictionary.Remove(nodeId);
            }

            RevitUnitsWatcher.UnregisterObserver(this);
        }

        /// <summary>
        /// Writes CurrentCellId as a child "Key" element only when it is non-empty, so a node
        /// without a cell saves no element.
        /// </summary>
        protected override void SerializeCore(XmlElement element, SaveContext context) {
            base.SerializeCore(element, context);
            if (string.IsNullOrEmpty(CurrentCellId)) return;
            var tagNode = element.OwnerDocument.CreateElement("Key");
            tagNode.InnerText = CurrentCellId;
            element.AppendChild(tagNode);
        }

        protected override void DeserializeCore(XmlElement nodeElement, SaveContext context) {
            base.DeserializeCore(nodeElement, context);
            var tagValue = nodeElement["Key"];
            if (tagValue != null) {
                // The saved key goes into LoadedKeyId, not CurrentCellId; without the element,
                // LoadedKeyId keeps the empty string from the constructor.
                LoadedKeyId = tagValue.InnerText;
            }
        }

        public void UpdateModelValue(ModelProperty property, string value) {
            // Every report is ignored while Keys is unconnected, which also makes the First()
            // calls below safe.
            if (!HasConnectedInput(indexCellsPort)) {
                return;
            }
            switch (property) {
                case ModelProperty.CellId:
                    // A ProjectsNodeModel upstream with a chosen project overrides the reported id
                    // with its own project id.
                    var projectsNodeModel = InPorts[indexCellsPort].Connectors.First().Start.Owner as ProjectsNodeModel;
                    if (projectsNodeModel?.CurrentProject != null) {
                        value = projectsNodeModel.CurrentProject.Id;
                    }
                    // For example, an empty value with CurrentProject set finds no project, so
                    // ManageSubscription(null) detaches the handlers and ProjectChanged fires with
                    // "" as sender.
                    if (string.IsNullOrEmpty(value) && CurrentProject == null) return;
                    var project = SDKHolder.Instance.Projects.FirstOrDefault(p => p.Id == value);
                    ManageSubscription(project);
                    DispatchOnUIThread(() => {
                        ProjectChanged?.Invoke(value, EventArgs.Empty);
                    });
                    return;
                case ModelProperty.Error:
                    // An empty error text clears the runtime error; any other text becomes a
                    // warning.
                    if (string.IsNullOrEmpty(value)) {
                        ClearRuntimeError();
                        return;
                    }
                    DispatchOnUIThread(() => Warning(value, true));
                    return;
                case ModelProperty.Failed:
                    PushData = false;
                    // Renews randomGuid and marks the node modified without forcing execution.
                    OnNodeModified(false);
                    return;
                case ModelProperty.Mode:
                    Mode res;
                    // An unparseable value keeps the previous mode, but validation below still
                    // runs.
                    if (Mode.TryParse(value, out res)) {
                        CurrentMode = res;
                    }
                    // Valid ports leave PushData alone; invalid ones also post their warning from
                    // inside IsInputPortsValid.
                    if (IsInputPortsValid()) return;
                    PushData = false;
                    OnNodeModified(false);
                    return;
                case ModelProperty.BlockRefresh:
                    bool blockNodeRefresh;
                    // An unparseable string leaves the flag unchanged.
                    if (bool.TryParse(value, out blockNodeRefresh)) {
                        BlockNodeRefresh = blockNodeRefresh;
                    }
                    return;
                case ModelProperty.Mask:
                    Filter = value;
                    return;
            }
        }

        /// <summary>
        /// Only BlockRefresh is answered; every other property yields null.
        /// </summary>
        public object GetModelValue(ModelProperty property) {
            switch (property) {
                case ModelProperty.BlockRefresh:
                    return BlockNodeRefresh;
            }
            return null;
        }

        /// <summary>
        /// Invalid input ports or unconnected Keys or Value emit nothing, as for a partially applied
        /// node; otherwise the push of the value to CurrentCellId, which ToEvnolio makes on request
        /// (PushData) or in the mode that pushes on every run. An unconnected Filter passes an empty
        /// string.
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes) {
            if (!IsInputPortsValid() || inputAstNodes[indexCellsPort] == null || inputAstNodes[indexValuePort] == null) {
                return new AssociativeNode[0];
            }
            // The argument order must match ToEvnolio's Func signature. PushData, CurrentCellId,
            // the GUID and randomGuid are embedded as literals, so later changes reach the call
            // only after the AST is rebuilt.
            var push = AstFactory.BuildFunctionCall(
                new Func<IEnumerable<CellWrapper>, string, object, string, bool, string, string, string, object>(ZeroTouchCoreWrapper.ToEvnolio),
                new List<AssociativeNode> {
                    inputAstNodes[indexCellsPort], inputAstNodes[indexModePort], inputAstNodes[indexValuePort],
                    inputAstNodes[indexFilterPort] ?? AstFactory.BuildStringNode(string.Empty), AstFactory.BuildBooleanNode(PushData),
                    AstFactory.BuildStringNode(CurrentCellId), AstFactory.BuildStringNode(GUID.ToString()), AstFactory.BuildStringNode(randomGuid)
                });
            return new[] { AstFactory.BuildAssignment(AstIdentifierForPreview, push) };
        }

        #endregion

        public void UnitsChaged() {
            // Unit changes force re-execution only in Export mode; other modes ignore them.
            if (CurrentMode != Mode.Export) return;
            OnNodeModified(true);
        }

        #region private methods

        private void ManageSubscription(Project newProject) {
            // Choosing the same project id again keeps the existing subscription, so handlers are
            // never added twice.
            if (CurrentProject != null && newProject != null && CurrentProject.Id == newProject.Id) return;
            // The old handlers are removed before subscribing, so the node never listens to two
            // projects at once.
            if (CurrentProject != null) {
                CurrentProject.DataTable.OnNotification -= OnNotification;
                CurrentProject.DataTable.OnError -= OnError;
            }

            if (newProject == null) {
                CurrentProject = null;
                return;
            }

            try {
                SDKHolder.Instance.Subscribe(newProject);
            }
            catch (Exception e) {
                Logger.Error("Failed to Subscribe for project {0}. Details: {1}.", newProject.Name, e);
                // The old project's handlers are gone, so the node is on no project; choosing one
                // again subscribes again.
                CurrentProject = null;
                DispatchOnUIThread(() => Warning(e.Message, false));
                return;
            }

            // CurrentProject is set and the handlers attached only after Subscribe succeeds.
            CurrentProject = newProject;
            newProject.DataTable.OnNotification += OnNotification;
            newProject.DataTable.OnError += OnError;
        }

        private void OnNotification(object sender, NotificationEventArgs e) {
            // Only Data notifications raise CellChanged, and it is invoked on the raising thread,
            // not through DispatchOnUIThread.
            if (e.Notification.CellEvent.Type == NotificationType.Data) {
                CellChanged?.Invoke();
            }
        }

        private void OnError(object sender, ErrorEventArgs e) {
            Logger.Error("OnError", e.Error);
            // Unlike the other warnings, this one is posted directly rather than dispatched to the
            // UI thread.
            Warning(e.Error.Message, false);
        }

        private const string CellsCorrectInputMessage = "Expected Evnolio Keys";
        private const string OutputModeMessage = "Incorrect mode connected";
        private const string InvalidLoopMessage = "Cyclic dependence";
        private string nodeId;
        /// <summary>
        /// Renewed by OnNodeModified and passed as the last argument of the compiled ToEvnolio
        /// call.
        /// </summary>
        private string randomGuid;

        public event EventHandler ProjectChanged;
        public event EventHandler FilterChanged;
        /// <summary>
        /// A public delegate field, not an event, so any holder can replace or invoke it.
        /// </summary>
        public Action CellChanged;

        private string filter;

        /// <summary>
        ///     Listens ModelProperties which changed inside node
        /// </summary>
        private void ToEvnolioNodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only a change of the GUID property matters here; all other property changes return
            // at once.
            if (e.PropertyName != Properties.Resources.GuidPropertyName) {
                return;
            }
            // After a GUID change the callbacks move from the old id to the new one, registered
            // with the indexer, so an existing key does not throw.
            ZeroTouchCoreWrapper.UpdateModelValueDictionary.Remove(nodeId);
            ZeroTouchCoreWrapper.GetModelValueDictionary.Remove(nodeId);
            nodeId = GUID.ToString();
            ZeroTouchCoreWrapper.UpdateModelValueDictionary[nodeId] = UpdateModelValue;
            ZeroTouchCoreWrapper.GetModelValueDictionary[nodeId] = GetModelValue;
        }

        public override void OnNodeModified(bool forceExecute = false) {
            // The token is renewed before the base call, so anything the base call triggers
            // already builds with the new value.
            randomGuid = Guid.NewGuid().ToString();
            base.OnNodeModified(forceExecute);
        }

        /// <summary>
        /// Checks run in order (mode, cells, cycle, filter); the first failure posts its own
        /// warning and stops, so at most one warning appears per call.
        /// </summary>
        private bool IsInputPortsValid() {
            if (!ValidateMode()) {
                DispatchOnUIThread(() => Warning(OutputModeMessage, true));
                return false;
            }
            if (!ValidateCells()) {
                DispatchOnUIThread(() => Warning(CellsCorrectInputMessage, true));
                return false;
            }
            if (!ValidateInputForCycle()) {
                DispatchOnUIThread(() => Warning(InvalidLoopMessage, true));
                return false;
            }
            if (!Utils.ValidateFilterInput(this, indexFilterPort)) {
                DispatchOnUIThread(() => Warning(Resources.InvalidFilterInput, true));
                return false;
            }
            return true;
        }

        private bool ValidateInputForCycle() {
            // Import mode and an unconnected Value never count as a cycle.
            if (CurrentMode == Mode.Import) return true;
            if (!HasConnectedInput(indexValuePort)) return true;
            var fromEvnolioNodeModel = InPorts[indexValuePort].Connectors.First().Start.Owner as FromEvnolioNodeModel;
            // The check fails only when Value comes directly from a FromEvnolioNodeModel in Export
            // mode on the same cell id; with both nodes on cell "abc" and the source in Export, it
            // returns false.
            return fromEvnolioNodeModel == null
                   || fromEvnolioNodeModel.CurrentMode != Mode.Export
                   || fromEvnolioNodeModel.CurrentCellId != CurrentCellId;
        }

        /// <summary>
        ///     Mode input port should be connected only
        ///     to <see cref="FlowControlNodeModel"/> and <see cref="StringInput"/>
        ///     If active element is <see cref="StringInput"/> then it's value
        ///     must be valid <see cref="Mode"/> mode.
        /// </summary>
        /// <returns></returns>
        private bool ValidateMode() {
            // An unconnected Mode is valid, because the port then uses its Import default.
            if (!HasConnectedInput(indexModePort)) return true;
            var activeNode = InPorts[indexModePort].Connectors.First().Start.Owner;
            if (activeNode is FlowControlNodeModel)
                return true;
            if (!(activeNode is CodeBlockNodeModel)
                && !(activeNode is StringInput)
                && !(activeNode is Symbol)
                && !(activeNode is Function))
                return false;

            var data = activeNode.CachedValue;
            // A missing or null cached value passes; only a value that is present gets checked.
            if (data == null || data.IsNull) return true;
            var value = data.Data as string;
            // A list, or any value that is not a string, is rejected before parsing.
            if (data.IsCollection || value == null) return false;

            Mode res;
            return Mode.TryParse(value, out res);
        }

        /// <summary>
        ///     Cells port should be connected with <see cref="ProjectsNodeModel"/>
        ///     or with list of valid <see cref="CellWrapper"/>'s
        /// </summary>
        /// <returns></returns>
        private bool ValidateCells() {
            if (!HasConnectedInput(indexCellsPort)) return true;
            var activeNode = InPorts[indexCellsPort].Connectors.First().Start.Owner;
            if (activeNode is ProjectsNodeModel)
                return true;
            if (!(activeNode is CodeBlockNodeModel)
                && !(activeNode is Symbol)
                && !(activeNode is Function))
                return false;

            var data = activeNode.CachedValue;
            // As with Mode, a missing or null cached value passes.
            if (data == null || data.IsNull) return true;

            if (!data.IsCollection) {
                var cellData = data.Data as CellWrapper;
                // A single value must be a CellWrapper.
                return cellData != null;
            }
            // In a list, every element must be a CellWrapper; an empty list passes because
            // FirstOrDefault returns null.
            var wrongData = data.GetElements().
                FirstOrDefault(e => !(e.Data is CellWrapper));
            return wrongData == null;
        }

        #endregion
    }
}
