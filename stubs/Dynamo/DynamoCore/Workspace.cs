// Stand-in of the Dynamo host: workspaces (the graph of nodes and connectors), their runs and their XML files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dynamo.Configuration;
using Dynamo.Engine;
using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.Utilities;

namespace Dynamo.Graph.Workspaces
{
    public abstract class WorkspaceModel
    {
        private readonly List<NodeModel> nodes = new List<NodeModel>();

        public string Name { get; set; } = "Home";
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// A copy of the node list, so a caller can change the graph while going through it.
        /// </summary>
        public IEnumerable<NodeModel> Nodes => nodes.ToList();

        public IEnumerable<ConnectorModel> Connectors => nodes.SelectMany(n => n.InPorts).SelectMany(p => p.Connectors).ToList();

        /// <summary>
        /// Writes the graph to an XML file: each node as an element named by its type (written by
        /// its SerializeCore), each connector by node GUID and port index.
        /// </summary>
        public void SaveAs(string newPath)
        {
            FileName = newPath;
            var document = new XmlDocument();
            var root = document.CreateElement("Workspace");
            document.AppendChild(root);
            root.SetAttribute("Name", Name);
            root.SetAttribute(Configurations.FilePathAttribName, newPath);
            if (this is HomeWorkspaceModel home) root.SetAttribute("RunType", home.RunSettings.RunType.ToString());
            var elements = root.AppendChild(document.CreateElement("Elements"));
            foreach (var node in nodes) elements.AppendChild(node.Serialize(document, SaveContext.File));
            var connectors = root.AppendChild(document.CreateElement("Connectors"));
            foreach (var connector in Connectors)
            {
                var element = document.CreateElement(typeof(ConnectorModel).FullName);
                element.SetAttribute("start", connector.Start.Owner.GUID.ToString());
                element.SetAttribute("start_index", connector.Start.Index.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute("end", connector.End.Owner.GUID.ToString());
                element.SetAttribute("end_index", connector.End.Index.ToString(CultureInfo.InvariantCulture));
                connectors.AppendChild(element);
            }
            document.Save(newPath);
        }

        internal void AddNode(NodeModel node)
        {
            nodes.Add(node);
            node.Modified += NodeModified;
            node.IsModified = true;
            NodeModified(node, false);
        }

        /// <summary>
        /// Takes the node out of the graph with its connectors, then disposes of it.
        /// </summary>
        internal void RemoveNode(NodeModel node)
        {
            if (!nodes.Remove(node)) return;
            node.Modified -= NodeModified;
            var connectors = node.InPorts.Concat(node.OutPorts).SelectMany(p => p.Connectors).ToList();
            foreach (var connector in connectors) Detach(connector);
            foreach (var downstream in connectors.Select(c => c.End.Owner).Where(n => n != node).Distinct()) downstream.OnNodeModified();
            node.Dispose();
        }

        /// <summary>
        /// Removes every node, with no run on the way.
        /// </summary>
        internal void Clear()
        {
            foreach (var node in nodes) node.Modified -= NodeModified;
            foreach (var node in Nodes) RemoveNode(node);
        }

        /// <summary>
        /// Wires an output to an input; an input holds one wire, so the one it had is taken away.
        /// </summary>
        internal ConnectorModel Connect(PortModel start, PortModel end)
        {
            foreach (var old in end.Connectors.ToList()) Detach(old);
            var connector = new ConnectorModel(start, end);
            start.Connectors.Add(connector);
            end.Connectors.Add(connector);
            end.Owner.OnNodeModified();
            return connector;
        }

        internal void Disconnect(ConnectorModel connector)
        {
            Detach(connector);
            connector.End.Owner.OnNodeModified();
        }

        protected virtual void NodeModified(NodeModel node, bool forceExecute)
        {
        }

        private static void Detach(ConnectorModel connector)
        {
            connector.Start.Connectors.Remove(connector);
            connector.End.Connectors.Remove(connector);
            connector.Start.Owner.OnPortDisconnected(connector.Start);
            connector.End.Owner.OnPortDisconnected(connector.End);
        }
    }

    public class HomeWorkspaceModel : WorkspaceModel
    {
        private readonly EngineController engine = new EngineController();
        private readonly object runLock = new object();
        private bool running;
        private bool runAgain;

        public RunSettings RunSettings { get; } = new RunSettings();

        public event EventHandler<EvaluationCompletedEventArgs> EvaluationCompleted;

        /// <summary>
        /// Runs the nodes marked modified and all nodes downstream of them, then raises
        /// EvaluationCompleted. Called during a run, it runs once more after it.
        /// </summary>
        public void Run()
        {
            lock (runLock)
            {
                if (running)
                {
                    runAgain = true;
                    return;
                }
                do
                {
                    runAgain = false;
                    running = true;
                    bool evaluated;
                    try
                    {
                        evaluated = engine.Run(Nodes.ToList());
                    }
                    finally
                    {
                        running = false;
                    }
                    EvaluationCompleted?.Invoke(this, new EvaluationCompletedEventArgs(evaluated));
                }
                while (runAgain);
            }
        }

        /// <summary>
        /// In the automatic mode a change runs the graph; during a run only a forced change asks for
        /// one more run, others wait for the next one.
        /// </summary>
        protected override void NodeModified(NodeModel node, bool forceExecute)
        {
            if (RunSettings.RunType != RunType.Automatic) return;
            lock (runLock)
            {
                if (!running) Run();
                else if (forceExecute) runAgain = true;
            }
        }

        /// <summary>
        /// Builds a workspace from a saved file: each node is created by its type name (or an older
        /// name from AlsoKnownAs) with its parameterless constructor, then reads its element.
        /// </summary>
        internal static HomeWorkspaceModel FromXml(XmlDocument document, string path)
        {
            var root = document.DocumentElement;
            var workspace = new HomeWorkspaceModel { FileName = path, Name = root.GetAttribute("Name") };
            workspace.RunSettings.RunType = RunType.Manual;
            var nodes = new Dictionary<string, NodeModel>();
            foreach (var element in Children(root, "Elements"))
            {
                var type = NodeTypes.Find(element.HasAttribute("type") ? element.GetAttribute("type") : element.Name);
                if (type == null) continue;
                var node = (NodeModel)Activator.CreateInstance(type, true);
                node.Deserialize(element, SaveContext.File);
                workspace.AddNode(node);
                nodes[node.GUID.ToString()] = node;
            }
            foreach (var element in Children(root, "Connectors"))
            {
                if (nodes.TryGetValue(element.GetAttribute("start"), out var start) && nodes.TryGetValue(element.GetAttribute("end"), out var end)
                    && int.TryParse(element.GetAttribute("start_index"), out var startIndex) && startIndex >= 0 && startIndex < start.OutPorts.Count
                    && int.TryParse(element.GetAttribute("end_index"), out var endIndex) && endIndex >= 0 && endIndex < end.InPorts.Count)
                {
                    workspace.Connect(start.OutPorts[startIndex], end.InPorts[endIndex]);
                }
            }
            if (Enum.TryParse(root.GetAttribute("RunType"), out RunType runType)) workspace.RunSettings.RunType = runType;
            return workspace;
        }

        private static IEnumerable<XmlElement> Children(XmlElement root, string name)
        {
            return root[name]?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>();
        }
    }

    public class CustomNodeWorkspaceModel : WorkspaceModel
    {
    }
}

namespace Dynamo.Models
{
    public enum RunType
    {
        Manual,
        Automatic
    }

    public class RunSettings
    {
        public RunType RunType { get; set; } = RunType.Automatic;
    }

    public class EvaluationCompletedEventArgs : EventArgs
    {
        public EvaluationCompletedEventArgs(bool evaluationTookPlace)
        {
            EvaluationTookPlace = evaluationTookPlace;
        }

        /// <summary>
        /// False when the graph was refused (a cycle).
        /// </summary>
        public bool EvaluationTookPlace { get; }
    }
}

namespace Dynamo.Utilities
{
    internal static class NodeTypes
    {
        /// <summary>
        /// The node type of that full name, or else the one that names it in AlsoKnownAs, among the
        /// loaded node libraries (this assembly and those built on it).
        /// </summary>
        internal static Type Find(string name)
        {
            var core = typeof(NodeModel).Assembly;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == core || a.GetReferencedAssemblies().Any(r => r.Name == core.GetName().Name)).SelectMany(LoadableTypes)
                .Where(t => t != null && !t.IsAbstract && typeof(NodeModel).IsAssignableFrom(t)).ToList();
            return types.FirstOrDefault(t => t.FullName == name)
                ?? types.FirstOrDefault(t => t.GetCustomAttributes<AlsoKnownAsAttribute>(false).Any(a => a.Values.Contains(name)));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }
    }
}
