/*
 * A hidden, deprecated Dynamo node that keeps a mode value restored from a saved graph but always
 * outputs an empty list. DeserializeCore runs the base restore and then looks for an "instance"
 * child element with a "data" attribute, parsing its text as a Mode. A missing element or
 * attribute, empty text or an unparsable name leaves CurrentMode at its default.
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
    [NodeName("EvnolioModeSwitcher")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("EvnolioPipe.Dynamo.NodeModels.EvnolioModeSwitcher")]
    public class EvnolioModeSwitcher : NodeModel
    {
        public Mode CurrentMode { get; private set; }

        public EvnolioModeSwitcher()
        {
            OutPortData.Add(new PortData(String.Empty, String.Empty));
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // The inputs are ignored and the output is an empty list, so downstream nodes receive
            // [] instead of a value.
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
            var dataAttr = instance.Attributes["data"];
            if (dataAttr == null) return;
            Mode mode;
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "1" yields
            // Mode value 1 even if no member has that value.
            if (!string.IsNullOrEmpty(dataAttr.InnerText) && Enum.TryParse(dataAttr.InnerText, out mode))
            {
                CurrentMode = mode;
            }
        }
    }
}
