/*
 * A visible Dynamo node with no inputs and one output that emits the Mode chosen on it.
 * BuildOutputAst compiles a call to ZeroTouchCoreWrapper.GetMode, passing the mode's name as a
 * string literal. SerializeCore saves that name in a "Mode" child element, and DeserializeCore
 * reads it back. A missing element or an unparsable name leaves CurrentMode unchanged.
 */
using System;
using System.Collections.Generic;
using Dynamo.Graph.Nodes;
using Evnolio.Dynamo.ZeroTouch;
using ProtoCore.AST.AssociativeAST;
using System.Xml;

namespace Evnolio.Dynamo.NodeModels
{
    [IsDesignScriptCompatible]
    [NodeName("Flow Control")]
    [NodeCategory("Evnolio")]
    [AlsoKnownAs("Evnolio.Dynamo.NodeModels")]
    [NodeDescription("FlowControl", typeof(Properties.Descriptions))]
    public class FlowControlNodeModel: NodeModel
    {
        public Mode CurrentMode { get; set; }

        public FlowControlNodeModel()
        {
            OutPortData.Add(new PortData(Properties.Descriptions.FlowControlOutPortName, Properties.Descriptions.FlowControlOutPortDesc));
            RegisterAllPorts();
        }

        /// <summary>
        /// The output is the chosen mode, passed through ZeroTouchCoreWrapper.GetMode.
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // The enum is passed by name, not by value: a member named X becomes the call
            // GetMode("X"), evaluated when the graph runs.
            var mode = AstFactory.BuildFunctionCall(new Func<string, string>(ZeroTouchCoreWrapper.GetMode),
                new List<AssociativeNode> { AstFactory.BuildStringNode(CurrentMode.ToString()) });
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), mode) };
        }

        protected override void SerializeCore(XmlElement element, global::Dynamo.Graph.SaveContext context)
        {
            base.SerializeCore(element, context);
            var modeElement = element.OwnerDocument.CreateElement("Mode");
            // ToString writes the member name, which is the form Enum.TryParse in DeserializeCore
            // reads back, so saving and loading keep the same mode.
            modeElement.InnerText = CurrentMode.ToString();
            element.AppendChild(modeElement);
        }

        protected override void DeserializeCore(XmlElement nodeElement, global::Dynamo.Graph.SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            // Graphs saved without this element, such as those written before the element existed,
            // simply keep the current CurrentMode.
            var modeElement = nodeElement["Mode"];
            if (modeElement == null) return;
            if (Enum.TryParse(modeElement.InnerText, out Mode m)) this.CurrentMode = m;
        }
    }
}
