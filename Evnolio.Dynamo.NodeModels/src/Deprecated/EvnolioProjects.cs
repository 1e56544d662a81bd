/*
 * Two hidden, deprecated nodes that both output an empty list no matter what is wired in.
 * EvnolioSelector keeps two identifiers restored from saved XML, and the transfer nodes read its
 * CellId when it is wired to their first input. EvnolioProjects holds no state and has only an
 * output. Both classes accept the older EvnolioPipe names through AlsoKnownAs.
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
    [NodeName("EvnolioSelector")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("EvnolioPipe.Dynamo.NodeModels.EvnolioSelector")]
    public class EvnolioSelector : NodeModel
    {
        /// <summary>
        /// Both ids start as empty strings and are changed only by DeserializeCore, which fills at
        /// most one of them per load.
        /// </summary>
        public string ProjectId { get; private set; }
        public string CellId { get; private set; }

        public EvnolioSelector()
        {
            OutPortData.Add(new PortData(String.Empty, String.Empty));
            InPortData.Add(new PortData(String.Empty, String.Empty));
            ProjectId = string.Empty;
            CellId = string.Empty;
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            return new[]
            {
                AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildExprList(new List<AssociativeNode>()))
            };
        }

        protected override void DeserializeCore(System.Xml.XmlElement nodeElement, global::Dynamo.Graph.SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            var instance = nodeElement["instance"];
            if (instance == null) return;
            var typeAttr = instance.Attributes["type"];
            var idAttr = instance.Attributes["id"];
            // Both the type and id attributes are required; if either is missing, both ids keep
            // their current values.
            if (typeAttr == null || idAttr == null) return;
            // Example: type "Evnolio.SDK.Types.EvnolioProject" with id "p1" sets ProjectId to "p1"
            // and leaves CellId empty; a type matching neither string changes nothing.
            if (typeAttr.InnerText == "EvnolioPipe.Dynamo.Utilities.MyEvnolioKey")
            {
                CellId = idAttr.InnerText;
            }
            else if(typeAttr.InnerText == "Evnolio.SDK.Types.EvnolioProject")
            {
                ProjectId = idAttr.InnerText;
            }
        }
    }


    [IsVisibleInDynamoLibrary(false)]
    [IsDesignScriptCompatible]
    [NodeName("EvnolioProjects")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("EvnolioPipe.Dynamo.NodeModels.EvnolioProjects")]
    public class EvnolioProjects : NodeModel
    {
        public EvnolioProjects()
        {
            OutPortData.Add(new PortData(String.Empty, String.Empty));
            // This node has no inputs, so the port list holds only the single output added above.
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            return new[]
            {
                AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildExprList(new List<AssociativeNode>()))
            };
        }
    }
}
