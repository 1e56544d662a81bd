// Stand-in of the Dynamo host: the model that holds the current workspace and carries out the commands the UI would send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dynamo.Core;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Models;

namespace Dynamo.Models
{
    public class DynamoModel
    {
        private WorkspaceModel currentWorkspace;
        private PortModel beginPort;

        public DynamoModel()
        {
            CurrentWorkspace = new HomeWorkspaceModel();
        }

        public event EventHandler<EvaluationCompletedEventArgs> EvaluationCompleted;

        public CustomNodeManager CustomNodeManager { get; } = new CustomNodeManager();

        public WorkspaceModel CurrentWorkspace
        {
            get => currentWorkspace;
            private set
            {
                currentWorkspace = value;
                if (value is HomeWorkspaceModel home) home.EvaluationCompleted += (sender, e) => EvaluationCompleted?.Invoke(this, e);
            }
        }

        public void ExecuteCommand(RecordableCommand command)
        {
            command.Execute(this);
        }

        /// <summary>
        /// Runs every node of the current workspace again.
        /// </summary>
        public void ForceRun()
        {
            foreach (var node in CurrentWorkspace.Nodes) node.IsModified = true;
            (CurrentWorkspace as HomeWorkspaceModel)?.Run();
        }

        /// <summary>
        /// Opens a saved graph in place of the current one, whose nodes are disposed of; a graph saved
        /// in the automatic mode runs at once.
        /// </summary>
        public void OpenFileFromPath(string xmlPath, bool forceManualExecutionMode = false)
        {
            var document = new XmlDocument();
            document.Load(xmlPath);
            CurrentWorkspace.Clear();
            var workspace = HomeWorkspaceModel.FromXml(document, xmlPath);
            if (forceManualExecutionMode) workspace.RunSettings.RunType = RunType.Manual;
            CurrentWorkspace = workspace;
            if (workspace.RunSettings.RunType == RunType.Automatic) workspace.Run();
        }

        public abstract class RecordableCommand
        {
            internal void Execute(DynamoModel model)
            {
                ExecuteCore(model);
            }

            protected abstract void ExecuteCore(DynamoModel model);
        }

        /// <summary>
        /// Places a node in the current workspace.
        /// </summary>
        public class CreateNodeCommand : RecordableCommand
        {
            public CreateNodeCommand(NodeModel node, double x, double y, bool defaultPosition, bool transformCoordinates)
            {
                Node = node;
                X = x;
                Y = y;
                DefaultPosition = defaultPosition;
            }

            public NodeModel Node { get; }
            public double X { get; }
            public double Y { get; }
            public bool DefaultPosition { get; }

            protected override void ExecuteCore(DynamoModel model)
            {
                if (!DefaultPosition)
                {
                    Node.X = X;
                    Node.Y = Y;
                }
                model.CurrentWorkspace.AddNode(Node);
            }
        }

        /// <summary>
        /// Deletes a node, with its connectors, from the current workspace.
        /// </summary>
        public class DeleteModelCommand : RecordableCommand
        {
            public DeleteModelCommand(Guid modelGuid)
            {
                ModelGuid = modelGuid;
            }

            public Guid ModelGuid { get; }

            protected override void ExecuteCore(DynamoModel model)
            {
                var node = model.CurrentWorkspace.Nodes.FirstOrDefault(n => n.GUID == ModelGuid);
                if (node != null) model.CurrentWorkspace.RemoveNode(node);
            }
        }

        /// <summary>
        /// Draws a connector as the mouse does: Begin on one port, End on a port of the other kind;
        /// Cancel drops it.
        /// </summary>
        public class MakeConnectionCommand : RecordableCommand
        {
            public enum Mode
            {
                Begin,
                End,
                Cancel
            }

            public MakeConnectionCommand(Guid nodeId, int portIndex, PortType portType, Mode mode)
            {
                ModelGuid = nodeId;
                PortIndex = portIndex;
                Type = portType;
                ConnectionMode = mode;
            }

            public Guid ModelGuid { get; }
            public int PortIndex { get; }
            public PortType Type { get; }
            public Mode ConnectionMode { get; }

            protected override void ExecuteCore(DynamoModel model)
            {
                var node = model.CurrentWorkspace.Nodes.FirstOrDefault(n => n.GUID == ModelGuid);
                var ports = node == null ? null : Type == PortType.Input ? node.InPorts : node.OutPorts;
                var port = ports != null && PortIndex >= 0 && PortIndex < ports.Count ? ports[PortIndex] : null;
                if (ConnectionMode == Mode.Begin)
                {
                    // Beginning on a wired input picks its connector up: the connector goes, and the
                    // drag goes on from its start.
                    var pickedUp = port?.PortType == PortType.Input ? port.Connectors.FirstOrDefault() : null;
                    model.beginPort = pickedUp?.Start ?? port;
                    if (pickedUp != null) model.CurrentWorkspace.Disconnect(pickedUp);
                    return;
                }
                var begin = model.beginPort;
                model.beginPort = null;
                if (ConnectionMode == Mode.Cancel || begin == null || port == null || begin.PortType == port.PortType) return;
                if (begin.PortType == PortType.Output) model.CurrentWorkspace.Connect(begin, port);
                else model.CurrentWorkspace.Connect(port, begin);
            }
        }
    }
}

namespace Dynamo.Core
{
    /// <summary>
    /// The custom nodes loaded in the session; custom nodes are not loaded here, so there are none.
    /// </summary>
    public class CustomNodeManager
    {
        public IEnumerable<CustomNodeWorkspaceModel> LoadedWorkspaces { get; } = new List<CustomNodeWorkspaceModel>();
    }
}

namespace Dynamo.ViewModels
{
    public class DynamoViewModel
    {
        public DynamoViewModel(DynamoModel model)
        {
            Model = model;
        }

        public DynamoModel Model { get; }
    }
}

namespace Dynamo.Configuration
{
    public static class Configurations
    {
        /// <summary>
        /// The attribute of a saved workspace's root element that holds the path it was written to.
        /// </summary>
        public static readonly string FilePathAttribName = "TargetXmlFilePath";
    }
}
