// Stand-in of the Dynamo host: the node model (Dynamo.Graph.Nodes) with its ports, state, events and XML form.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dynamo.Graph;
using Dynamo.Graph.Connectors;
using ProtoCore.AST.AssociativeAST;
using ProtoCore.Mirror;
using ProtoCore.NameProcessing;

namespace Dynamo.Graph.Nodes
{
    /// <summary>
    /// Imitates the host's node model. A node builds its input and output PortModels from
    /// InPortData and OutPortData when RegisterAllPorts is called. It reports changes of GUID,
    /// state and cached value through PropertyChanged and signals the workspace through Modified.
    /// It writes and reads its GUID, name, position and the input ports' default flags as XML.
    /// </summary>
    public enum PortType
    {
        Input,
        Output
    }

    public enum ElementState
    {
        Dead,
        Active,
        Warning,
        PersistentWarning,
        Error
    }

    public class PortData
    {
        public PortData(string name, string toolTipString, AssociativeNode defaultValue = null)
        {
            Name = name;
            ToolTipString = toolTipString;
            DefaultValue = defaultValue;
        }

        public string Name { get; set; }
        public string ToolTipString { get; set; }
        public AssociativeNode DefaultValue { get; set; }
    }

    public class PortModel
    {
        public PortModel(PortType portType, NodeModel owner, PortData data)
        {
            PortType = portType;
            Owner = owner;
            Name = data.Name;
            ToolTip = data.ToolTipString;
            DefaultValue = data.DefaultValue;
            UsingDefaultValue = DefaultValue != null;
        }

        public PortType PortType { get; }
        public NodeModel Owner { get; }
        public string Name { get; }
        public string ToolTip { get; }
        public int Index => (PortType == PortType.Input ? Owner.InPorts : Owner.OutPorts).IndexOf(this);
        public ObservableCollection<ConnectorModel> Connectors { get; } = new ObservableCollection<ConnectorModel>();
        public bool IsConnected => Connectors.Count > 0;

        /// <summary>
        /// The value an unconnected input takes while UsingDefaultValue is set.
        /// </summary>
        public AssociativeNode DefaultValue { get; }
        public bool UsingDefaultValue { get; set; }
    }

    public abstract class NodeModel : INotifyPropertyChanged, IDisposable
    {
        private Guid guid = Guid.NewGuid();
        private ElementState state = ElementState.Active;
        private MirrorData cachedValue;

        protected NodeModel()
        {
            Name = GetType().GetCustomAttribute<NodeNameAttribute>()?.Name ?? GetType().Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<PortModel> PortDisconnected;
        internal event Action<NodeModel, bool> Modified;

        public Guid GUID
        {
            get => guid;
            set
            {
                guid = value;
                RaisePropertyChanged(nameof(GUID));
            }
        }

        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public List<PortData> InPortData { get; } = new List<PortData>();
        public List<PortData> OutPortData { get; } = new List<PortData>();
        public ObservableCollection<PortModel> InPorts { get; } = new ObservableCollection<PortModel>();
        public ObservableCollection<PortModel> OutPorts { get; } = new ObservableCollection<PortModel>();

        /// <summary>
        /// The nodes that an output of this node feeds.
        /// </summary>
        public IEnumerable<NodeModel> OutputNodes => OutPorts.SelectMany(p => p.Connectors).Select(c => c.End.Owner).Distinct().ToList();

        /// <summary>
        /// The value of the last run: the output's value, or the list of outputs for a node with several.
        /// </summary>
        public MirrorData CachedValue
        {
            get => cachedValue;
            internal set
            {
                cachedValue = value;
                RaisePropertyChanged(nameof(CachedValue));
            }
        }

        public ElementState State
        {
            get => state;
            set
            {
                state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// The text of the warning the node shows.
        /// </summary>
        public string ToolTipText { get; private set; } = string.Empty;

        /// <summary>
        /// Set when the node must run in the next run: new, rewired or marked modified.
        /// </summary>
        public bool IsModified { get; internal set; } = true;

        public IdentifierNode AstIdentifierForPreview => new IdentifierNode(NodeVariableNames.Preview(GUID));

        public bool HasConnectedInput(int index)
        {
            return index >= 0 && index < InPorts.Count && InPorts[index].IsConnected;
        }

        /// <summary>
        /// Shows a warning; a persistent one stays over later runs until the node clears it.
        /// </summary>
        public void Warning(string p, bool isPersistent = false)
        {
            ToolTipText = p;
            State = isPersistent ? ElementState.PersistentWarning : ElementState.Warning;
        }

        public void ClearRuntimeError()
        {
            ToolTipText = string.Empty;
            State = ElementState.Active;
        }

        /// <summary>
        /// There is no UI thread here: the action runs at once.
        /// </summary>
        public void DispatchOnUIThread(Action a)
        {
            a();
        }

        /// <summary>
        /// Marks the node to run in the next run; the workspace runs at once in the automatic mode, or
        /// once more after the current run when forceExecute is set.
        /// </summary>
        public virtual void OnNodeModified(bool forceExecute = false)
        {
            IsModified = true;
            Modified?.Invoke(this, forceExecute);
        }

        public virtual void Dispose()
        {
        }

        public virtual IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            return OutPorts.Select(p => AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(p.Index), AstFactory.BuildNullNode())).ToList();
        }

        /// <summary>
        /// The variable of an output; a node with one output (or none) has the preview variable.
        /// </summary>
        public virtual IdentifierNode GetAstIdentifierForOutputIndex(int outputIndex)
        {
            if (outputIndex < 0 || outputIndex > OutPorts.Count)
                throw new ArgumentOutOfRangeException(nameof(outputIndex));
            return OutPorts.Count <= 1 ? AstIdentifierForPreview : new IdentifierNode(NodeVariableNames.Output(GUID, outputIndex));
        }

        public XmlElement Serialize(XmlDocument xmlDocument, SaveContext context)
        {
            var element = xmlDocument.CreateElement(GetType().FullName);
            SerializeCore(element, context);
            return element;
        }

        public void Deserialize(XmlElement element, SaveContext context)
        {
            DeserializeCore(element, context);
        }

        protected void RegisterAllPorts()
        {
            InPorts.Clear();
            OutPorts.Clear();
            foreach (var data in InPortData) InPorts.Add(new PortModel(PortType.Input, this, data));
            foreach (var data in OutPortData) OutPorts.Add(new PortModel(PortType.Output, this, data));
        }

        protected virtual void SerializeCore(XmlElement element, SaveContext context)
        {
            element.SetAttribute("guid", GUID.ToString());
            element.SetAttribute("type", GetType().FullName);
            element.SetAttribute("nickname", Name);
            element.SetAttribute("x", X.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("y", Y.ToString(CultureInfo.InvariantCulture));
            foreach (var port in InPorts)
            {
                var portInfo = element.OwnerDocument.CreateElement("PortInfo");
                portInfo.SetAttribute("index", port.Index.ToString(CultureInfo.InvariantCulture));
                portInfo.SetAttribute("default", port.UsingDefaultValue.ToString());
                element.AppendChild(portInfo);
            }
        }

        protected virtual void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
            if (Guid.TryParse(nodeElement.GetAttribute("guid"), out var id)) GUID = id;
            if (nodeElement.HasAttribute("nickname")) Name = nodeElement.GetAttribute("nickname");
            if (double.TryParse(nodeElement.GetAttribute("x"), NumberStyles.Float, CultureInfo.InvariantCulture, out var x)) X = x;
            if (double.TryParse(nodeElement.GetAttribute("y"), NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) Y = y;
            foreach (var portInfo in nodeElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "PortInfo"))
            {
                if (int.TryParse(portInfo.GetAttribute("index"), out var index) && index >= 0 && index < InPorts.Count
                    && bool.TryParse(portInfo.GetAttribute("default"), out var usingDefault))
                {
                    InPorts[index].UsingDefaultValue = usingDefault;
                }
            }
        }

        internal void OnPortDisconnected(PortModel port)
        {
            PortDisconnected?.Invoke(port);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeNameAttribute : Attribute
    {
        public NodeNameAttribute(string elementName)
        {
            Name = elementName;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeCategoryAttribute : Attribute
    {
        public NodeCategoryAttribute(string category)
        {
            ElementCategory = category;
        }

        public string ElementCategory { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeDescriptionAttribute : Attribute
    {
        public NodeDescriptionAttribute(string description)
        {
            ElementDescription = description;
        }

        /// <summary>
        /// The description is the resource string of that name in the resource class.
        /// </summary>
        public NodeDescriptionAttribute(string descriptionResourceId, Type resourceType)
        {
            var property = resourceType.GetProperty(descriptionResourceId, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            ElementDescription = property?.GetValue(null) as string ?? descriptionResourceId;
        }

        public string ElementDescription { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IsDesignScriptCompatibleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IsMetaNodeAttribute : Attribute
    {
    }

    /// <summary>
    /// The older type names under which saved graphs name this node.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AlsoKnownAsAttribute : Attribute
    {
        public AlsoKnownAsAttribute(params string[] values)
        {
            Values = values;
        }

        public string[] Values { get; }
    }
}
