/*
 * Replaces deprecated Evnolio nodes in the open Dynamo workspace with current node models once the
 * graph has been evaluated. Assigning CurrentDynamoViewModel subscribes a handler to
 * EvaluationCompleted. On the first completion the handler unsubscribes, sends every workspace
 * node to a MigrateDeprecatedNode overload chosen at run time, deletes the old nodes those
 * overloads collected in deprecatedNodes, clears the list and shows a message. Every create,
 * delete and connect step is a model command run through Dispatcher.Invoke, so Dispatcher and the
 * view model must both be set before evaluation ends.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using Dynamo.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Evnolio.Dynamo.NodeModels.Deprecated;
using EvnolioProjects = Evnolio.Dynamo.NodeModels.Deprecated.EvnolioProjects;
using EvnolioModeSwitcher = Evnolio.Dynamo.NodeModels.Deprecated.EvnolioModeSwitcher;

namespace Evnolio.Dynamo.NodeModels
{
    [IsVisibleInDynamoLibrary(false)]
    public static class MigrationManager
    {
        #region private members

        /// <summary>
        /// Old nodes queued by the migration overloads; they stay in the graph until every node has
        /// been visited, and the list is emptied after they are deleted.
        /// </summary>
        private static List<NodeModel> deprecatedNodes = new List<NodeModel>();

        private static DynamoViewModel currentDynamoViewModel;

        #endregion

        #region public properties

        /// <summary>
        /// Dispatcher that runs every model command; it must be assigned before migration starts.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }
        public static DynamoViewModel CurrentDynamoViewModel
        {
            get { return currentDynamoViewModel; }
            set
            {
                currentDynamoViewModel = value;
                // Each assignment adds a subscription that the handler removes after one run, so
                // migration happens once per assignment.
                currentDynamoViewModel.Model.EvaluationCompleted +=
                    Model_EvaluationCompleted;
            }
        }

        #endregion

        #region private method

        private static void Model_EvaluationCompleted(object sender,
            global::Dynamo.Models.EvaluationCompletedEventArgs e)
        {
            currentDynamoViewModel.Model.EvaluationCompleted -=
                Model_EvaluationCompleted;
            var workspace = currentDynamoViewModel.Model.CurrentWorkspace;
            // Casting to dynamic picks the overload by the node's run-time type, and node types
            // without their own overload reach the empty object overload.
            foreach (var node in workspace.Nodes) MigrateDeprecatedNode(node as dynamic);
            // Deletion waits until all nodes are visited because the overloads still read the old
            // nodes' connectors to rewire them.
            deprecatedNodes.ForEach(x => DeleteNode(x.GUID));
            deprecatedNodes.Clear();
            // Cleared through the field because the property setter dereferences its value and
            // would subscribe again.
            currentDynamoViewModel = null;
            MessageBox.Show(Properties.Resources.MigrationMessage);
        }

        private static void CreateNode(NodeModel node, double positionX, double positionY)
        {
            // Invoke blocks until the command has run on the dispatcher's thread, so the new node
            // exists before callers connect to its GUID.
            Dispatcher.Invoke( () =>
            {
                CurrentDynamoViewModel.Model.ExecuteCommand(
                    new global::Dynamo.Models.DynamoModel.CreateNodeCommand(node,
                        positionX, positionY, false, true));
            });
        }

        private static void DeleteNode(Guid guid)
        {
            Dispatcher.Invoke(() =>
            {
                CurrentDynamoViewModel.Model.ExecuteCommand(
                    new global::Dynamo.Models.DynamoModel.DeleteModelCommand(guid));
            });
        }

        /// <summary>
        /// Links output port inputIndex of node inputGuid to input port outputIndex of node
        /// outputGuid with a begin-then-end pair of commands; for example, (new, 0, B, 2) joins the
        /// new node's first output to B's third input.
        /// </summary>
        private static void MakeNodeConnection(Guid inputGuid, int inputIndex,
            Guid outputGuid, int outputIndex)
        {
            Dispatcher.Invoke(() =>
            {
                CurrentDynamoViewModel.Model.ExecuteCommand(
                    new global::Dynamo.Models.DynamoModel.MakeConnectionCommand(
                        inputGuid, inputIndex,
                        PortType.Output,
                        global::Dynamo.Models.DynamoModel.MakeConnectionCommand.Mode.Begin));
                CurrentDynamoViewModel.Model.ExecuteCommand(
                    new global::Dynamo.Models.DynamoModel.MakeConnectionCommand(
                        outputGuid, outputIndex,
                        PortType.Input,
                        global::Dynamo.Models.DynamoModel.MakeConnectionCommand.Mode.End));
            });
        }

        private static void MigrateDeprecatedNode(EvnolioProjects node)
        {
            deprecatedNodes.Add(node);
            if (node.OutputNodes.Any())
            {
                // The loop ends only because each new connection to the downstream input port
                // takes the old connector off this port; it creates one replacement per downstream
                // connector, placed at that downstream node's position.
                while (node.OutPorts.First().Connectors.Any())
                {
                    var inputNode = new ProjectsNodeModel();
                    var outputPort = node.OutPorts.First().Connectors.First().End;
                    // A downstream EvnolioSelector passes its ProjectId on, so the replacement
                    // keeps the chosen project.
                    var neighbourSelector = outputPort.Owner as EvnolioSelector;
                    if (neighbourSelector != null)
                        inputNode.LoadedProjectId = neighbourSelector.ProjectId;
                    CreateNode(inputNode, outputPort.Owner.X, outputPort.Owner.Y);
                    MakeNodeConnection(inputNode.GUID, 0, outputPort.Owner.GUID,
                        outputPort.Index);
                }
                return;
            }
            
            // With no connected outputs, a single replacement takes the old node's position.
            var tempNode = new ProjectsNodeModel();
            CreateNode(tempNode, node.X, node.Y);
        }

        private static void MigrateDeprecatedNode(EvnolioModeSwitcher node)
        {
            deprecatedNodes.Add(node);
            var tempNode = new FlowControlNodeModel();
            tempNode.CurrentMode = node.CurrentMode;
            CreateNode(tempNode, node.X, node.Y);
            // Each connector on the first out port is moved to output 0 of the replacement; the
            // loop relies on the new connection displacing the old connector.
            while (node.OutPorts.First().Connectors.Any())
            {
                var firstConnect = node.OutPorts.First().Connectors.First();
                MakeNodeConnection(tempNode.GUID, 0, 
                    firstConnect.End.Owner.GUID, firstConnect.End.Index);
            }
        }

        private static void MigrateDeprecatedNode(ToEvnolio node)
        {
            deprecatedNodes.Add(node);
            // Input indices carry over unchanged, so a source wired to old input 2 is wired to new
            // input 2; only the first connector of each input is read.
            var toEvnolio = new ToEvnolioNodeModel() { CurrentCellId = node.CellId};
            CreateNode(toEvnolio, node.X, node.Y);
            foreach (var port in node.InPorts.Where(p => node.HasConnectedInput(p.Index)))
            {
                var startPort = port.Connectors.First().Start;
                MakeNodeConnection(startPort.Owner.GUID, startPort.Index, 
                    toEvnolio.GUID, port.Index);
            }
        }

        private static void MigrateDeprecatedNode(FromEvnolio node)
        {
            deprecatedNodes.Add(node);
            var fromEvnolio = new FromEvnolioNodeModel
            {
                CurrentCellId = node.CellId,
                ValueJson = node.Json
            };
            CreateNode(fromEvnolio, node.X, node.Y);
            foreach (var port in node.InPorts.Where(p => node.HasConnectedInput(p.Index)))
            {
                var startPort = port.Connectors.First().Start;
                MakeNodeConnection(startPort.Owner.GUID, startPort.Index,
                    fromEvnolio.GUID, port.Index);
            }
            var outputConnectors = node.OutPorts.First().Connectors;
            while (outputConnectors.Any())
            {
                var outputConnector = node.OutPorts.First().Connectors.First();
                MakeNodeConnection(fromEvnolio.GUID, 0, outputConnector.End.Owner.GUID, outputConnector.End.Index);
            }
        }

        private static void MigrateDeprecatedNode(EvnolioProjectKeys node)
        {
            ConnectNodeNeighbours(node);
        }

        private static void MigrateDeprecatedNode(EvnolioSelector node)
        {
            ConnectNodeNeighbours(node);
        }

        /// <summary>
        /// Fallback for every node type that has no overload of its own.
        /// </summary>
        private static void MigrateDeprecatedNode(object node)
        {
        }

        /// <summary>
        /// Removes a pass-through node by wiring the source of its first input straight to every
        /// downstream input of its first output; for example, A feeding this node, which feeds B
        /// and C, becomes A feeding B and A feeding C. With no input connection the node is only
        /// queued for deletion and its downstream links are not rewired.
        /// </summary>
        private static void ConnectNodeNeighbours(NodeModel node)
        {
            deprecatedNodes.Add(node);
            var inputConnector = node.InPorts.First().Connectors.FirstOrDefault();
            if(inputConnector == null) return;
            var outputConnectors = node.OutPorts.First().Connectors;
            while (outputConnectors.Any())
            {
                var outputConnector =node.OutPorts.First().Connectors.First();
                MakeNodeConnection(inputConnector.Start.Owner.GUID,
                    inputConnector.Start.Index,
                    outputConnector.End.Owner.GUID,
                    outputConnector.End.Index);
            }
        }

        #endregion
    }
}
