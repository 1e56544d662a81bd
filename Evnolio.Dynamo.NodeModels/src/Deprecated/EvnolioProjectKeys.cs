/*
 * A hidden, deprecated Dynamo node with one unnamed input and one unnamed output; it ignores the
 * input, outputs an empty list, and AlsoKnownAs lets graphs saved under the EvnolioPipe name
 * resolve to it.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;
using Mode = Evnolio.Dynamo.Mode;

namespace Evnolio.Dynamo.NodeModels.Deprecated
{
    [IsVisibleInDynamoLibrary(false)]
    [IsDesignScriptCompatible]
    [NodeName("EvnolioProjectKeys")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("EvnolioPipe.Dynamo.NodeModels.EvnolioProjectKeys")]
    public class EvnolioProjectKeys : NodeModel
    {
        public EvnolioProjectKeys()
        {
            OutPortData.Add(new PortData(String.Empty, String.Empty));
            InPortData.Add(new PortData(String.Empty, String.Empty));
            // RegisterAllPorts builds the ports from OutPortData and InPortData, so both lists
            // must be filled before it runs.
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // The result does not depend on inputAstNodes: it is always a single assignment of an
            // empty list to output 0.
            return new[]
            {
                AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildExprList(new List<AssociativeNode>()))
            };
        }
    }
}
