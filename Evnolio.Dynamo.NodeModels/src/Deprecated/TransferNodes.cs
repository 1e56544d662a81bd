/*
 * Two hidden, deprecated transfer nodes: ToEvnolio has three inputs and no outputs, and
 * FromEvnolio has two inputs and one output. While building its AST, each node copies CellId once
 * from an EvnolioSelector wired to its first input, and both emit only an empty-list assignment.
 * FromEvnolio also restores Json from the saved "data" attribute by passing it to
 * XmlDeserializer.DeserializeXml, which returns an empty string when the text is empty or cannot
 * be read. Neither node reads its inputs' values; only the wiring to a selector matters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;
using Mode = Evnolio.Dynamo.Mode;

namespace Evnolio.Dynamo.NodeModels.Deprecated
{
    [IsVisibleInDynamoLibrary(false)]
    [IsDesignScriptCompatible]
    [NodeName("ToEvnolio")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("EvnolioPipe.Dynamo.NodeModels.ToEvnolio")]
    public class ToEvnolio : NodeModel
    {
        /// <summary>
        /// Empty until a connected selector supplies a non-empty CellId; once it is filled, later
        /// builds keep it.
        /// </summary>
        public string CellId { get; private set; }

        public ToEvnolio()
        {
            InPortData.Add(new PortData(String.Empty, String.Empty));
            InPortData.Add(new PortData(String.Empty, String.Empty));
            InPortData.Add(new PortData(String.Empty, String.Empty));
            CellId = string.Empty;
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // CellId is taken from an upstream EvnolioSelector only once, while it is still empty;
            // after that, changes upstream are ignored.
            if (HasConnectedInput(0) && string.IsNullOrEmpty(CellId))
            {
                // HasConnectedInput(0) is checked first so the first port has a connector to take;
                // only that first connector is used, and if its owner is not an EvnolioSelector,
                // CellId stays empty and the lookup is tried again on the next build.
                EvnolioSelector selector = InPorts.First().Connectors.First().Start.Owner as EvnolioSelector;
                if (selector != null) CellId = selector.CellId;
            }

            return new[]
            {
                AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildExprList(new List<AssociativeNode>()))
            };
        }
    }

    [IsVisibleInDynamoLibrary(false)]
    [IsDesignScriptCompatible]
    [NodeName("FromEvnolio")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("EvnolioPipe.Dynamo.NodeModels.FromEvnolio")]
    public class FromEvnolio : NodeModel
    {
        public string CellId { get; private set; }
        /// <summary>
        /// Holds the re-serialized payload from the saved data attribute, or an empty string when
        /// the attribute is absent or unreadable; AST building never changes it.
        /// </summary>
        public string Json { get; private set; }

        public FromEvnolio()
        {
            InPortData.Add(new PortData(String.Empty, String.Empty));
            InPortData.Add(new PortData(String.Empty, String.Empty));
            OutPortData.Add(new PortData(String.Empty, String.Empty));
            CellId = string.Empty;
            Json = string.Empty;
            RegisterAllPorts();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // Same one-time lookup as ToEvnolio: CellId is filled from the first connected
            // EvnolioSelector and kept.
            if (HasConnectedInput(0) && string.IsNullOrEmpty(CellId))
            {
                // If the selector's own CellId is still empty, this copies an empty string, so the
                // check above lets the next build try again.
                EvnolioSelector selector = InPorts.First().Connectors.First().Start.Owner as EvnolioSelector;
                if(selector != null) CellId = selector.CellId;
            }

            return new[] {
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
            // A malformed payload, such as invalid base64, is logged inside DeserializeXml and
            // gives an empty Json, so loading the node still completes.
            Json = XmlDeserializer.DeserializeXml(dataAttr.InnerText);
        }
    }
}
