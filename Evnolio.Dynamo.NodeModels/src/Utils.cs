/*
 * Decides whether a node's input port may be accepted as a filter: an unconnected port passes, and
 * a connected one passes only when its first connector starts at a string input node, or at a code
 * block, symbol or function whose cached value is a string.
 */
using System.Linq;

using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Nodes.CustomNodes;

namespace Evnolio.Dynamo.NodeModels
{
    public class Utils
    {
        public static bool ValidateFilterInput(NodeModel nodeModel, int portIndex)
        {
            if (!nodeModel.HasConnectedInput(portIndex)) { return true; }
            var connector = nodeModel
                .InPorts[portIndex]
                .Connectors
                .FirstOrDefault();
            // A connected port that yields no connector is rejected.
            if (connector == null) { return false; }
            var inputNode = connector.Start.Owner;
            if (inputNode is CoreNodeModels.Input.StringInput)
            {
                return true;
            }
            if (inputNode is CodeBlockNodeModel || inputNode is Symbol || inputNode is Function)
            {
                // A missing or null cached value also passes, so an upstream node with no string
                // value yet is not rejected.
                if (inputNode.CachedValue == null) { return true; }
                if (inputNode.CachedValue.IsNull) { return true; }
                return (inputNode.CachedValue.Data is string);
            }
            return false;
        }
    }
}
