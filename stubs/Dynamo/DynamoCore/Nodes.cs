// Stand-in of the Dynamo host: connectors, the save context and the built-in nodes (code block, string input, custom-node parts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;

namespace Dynamo.Graph
{
    public enum SaveContext
    {
        None,
        File,
        Copy,
        Undo
    }
}

namespace Dynamo.Graph.Connectors
{
    /// <summary>
    /// A wire from an output port (Start) to an input port (End).
    /// </summary>
    public class ConnectorModel
    {
        internal ConnectorModel(PortModel start, PortModel end)
        {
            Start = start;
            End = end;
        }

        public PortModel Start { get; }
        public PortModel End { get; }
    }
}

namespace Dynamo.Graph.Nodes.CustomNodes
{
    /// <summary>
    /// The input of a custom node's definition.
    /// </summary>
    public class Symbol : NodeModel
    {
    }

    /// <summary>
    /// An instance of a custom node.
    /// </summary>
    public class Function : NodeModel
    {
    }
}

namespace Dynamo.Graph.Nodes
{
    /// <summary>
    /// A code block holding one literal expression: a number, a "string", true, false, null, or a
    /// list of these in [ ] or { }.
    /// </summary>
    [NodeName("Code Block")]
    public class CodeBlockNodeModel : NodeModel
    {
        private string code = string.Empty;

        public CodeBlockNodeModel()
        {
            OutPortData.Add(new PortData(string.Empty, string.Empty));
            RegisterAllPorts();
        }

        public CodeBlockNodeModel(string userCode) : this()
        {
            code = userCode;
        }

        public string Code
        {
            get => code;
            set
            {
                code = value;
                OnNodeModified();
            }
        }

        /// <summary>
        /// This stub reads only one literal (a number, a quoted string, true, false, null, or a
        /// bracketed list of these) and assigns it to its single output port, which is fixed at
        /// construction, and any other text throws FormatException; unlike Dynamo, whose code block
        /// compiles any DesignScript statements, such as calls, variables and several lines, and
        /// gives each assigned statement its own output port.
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            var text = code.Trim().TrimEnd(';');
            var position = 0;
            var value = Parse(text, ref position);
            if (position != text.Length)
                throw new FormatException("Unexpected text in the code block: " + text.Substring(position));
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), value) };
        }

        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);
            element.SetAttribute("CodeText", code);
        }

        protected override void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            code = nodeElement.GetAttribute("CodeText");
        }

        private static AssociativeNode Parse(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
            if (position == text.Length) throw new FormatException("Expected a value in the code block.");
            var first = text[position];
            if (first == '"')
            {
                var end = text.IndexOf('"', position + 1);
                if (end < 0) throw new FormatException("Unterminated string in the code block.");
                var literal = text.Substring(position + 1, end - position - 1);
                position = end + 1;
                return AstFactory.BuildStringNode(literal);
            }
            if (first == '[' || first == '{')
            {
                var close = first == '[' ? ']' : '}';
                var items = new List<AssociativeNode>();
                position++;
                while (true)
                {
                    while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
                    if (position < text.Length && text[position] == close) break;
                    if (items.Count > 0)
                    {
                        if (position == text.Length || text[position] != ',') throw new FormatException("Expected ',' or '" + close + "' in the code block.");
                        position++;
                    }
                    items.Add(Parse(text, ref position));
                }
                position++;
                return AstFactory.BuildExprList(items);
            }
            var start = position;
            while (position < text.Length && (char.IsLetterOrDigit(text[position]) || "+-.".IndexOf(text[position]) >= 0)) position++;
            var token = text.Substring(start, position - start);
            if (token == "true" || token == "false") return AstFactory.BuildBooleanNode(token == "true");
            if (token == "null") return AstFactory.BuildNullNode();
            if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer)) return AstFactory.BuildIntNode(integer);
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var real)) return AstFactory.BuildDoubleNode(real);
            throw new FormatException("Unknown value in the code block: " + (token.Length > 0 ? token : text.Substring(start)));
        }
    }
}

namespace CoreNodeModels.Input
{
    /// <summary>
    /// The "String" input node: outputs the text the user typed.
    /// </summary>
    [NodeName("String")]
    public class StringInput : NodeModel
    {
        private string value = string.Empty;

        public StringInput()
        {
            OutPortData.Add(new PortData(string.Empty, string.Empty));
            RegisterAllPorts();
        }

        public string Value
        {
            get => value;
            set
            {
                this.value = value;
                OnNodeModified();
            }
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildStringNode(value)) };
        }

        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);
            var valueElement = element.OwnerDocument.CreateElement(typeof(string).FullName);
            valueElement.SetAttribute("value", value);
            element.AppendChild(valueElement);
        }

        protected override void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            var valueElement = nodeElement[typeof(string).FullName];
            if (valueElement != null) value = valueElement.GetAttribute("value");
        }
    }
}
