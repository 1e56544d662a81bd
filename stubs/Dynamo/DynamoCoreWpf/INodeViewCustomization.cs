// Stand-in of part of Dynamo's WPF host: the interface through which a node library adds controls to its nodes' views.
using Dynamo.Controls;
using Dynamo.Graph.Nodes;

namespace Dynamo.Wpf
{
    /// <summary>
    /// The host calls CustomizeView once a view for a node of type T exists, and Dispose when the view goes.
    /// </summary>
    public interface INodeViewCustomization<in T> : System.IDisposable where T : NodeModel
    {
        void CustomizeView(T model, NodeView nodeView);
    }
}
