// Stand-in of the Dynamo host: the engine that runs a graph, building each node's AST and evaluating it by calling the zero-touch functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;
using ProtoCore.Mirror;

namespace Dynamo.Engine
{
    internal class EngineController
    {
        private const string CycleWarning = "The graph has a cycle through this node, so it is not run.";

        /// <summary>
        /// The values of the node variables, kept from run to run.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// In dependency order, runs each node that is modified or has an upstream node that ran in
        /// this run. A graph with a cycle is refused: its nodes on or after the cycle get a warning and
        /// nothing runs. Returns whether the graph ran.
        /// </summary>
        internal bool Run(List<NodeModel> nodes)
        {
            var upstream = nodes.ToDictionary(n => n, n => n.InPorts.SelectMany(p => p.Connectors).Select(c => c.Start.Owner).Distinct().ToList());
            var order = new List<NodeModel>();
            var pending = new List<NodeModel>(nodes);
            while (true)
            {
                var ready = pending.Where(n => upstream[n].All(order.Contains)).ToList();
                if (ready.Count == 0) break;
                order.AddRange(ready);
                pending.RemoveAll(ready.Contains);
            }
            if (pending.Count > 0)
            {
                foreach (var node in pending) node.Warning(CycleWarning);
                return false;
            }
            var ran = new HashSet<NodeModel>();
            foreach (var node in order)
            {
                if (!node.IsModified && !upstream[node].Any(ran.Contains)) continue;
                node.IsModified = false;
                ran.Add(node);
                Execute(node);
            }
            return true;
        }

        /// <summary>
        /// An input is the upstream output's variable, or the port's default, or null for an
        /// unconnected input without one: the node decides what a partial application builds. An
        /// exception makes a warning and null outputs.
        /// </summary>
        private void Execute(NodeModel node)
        {
            if (node.State == ElementState.Warning || node.State == ElementState.Dead) node.ClearRuntimeError();
            var outputs = Enumerable.Range(0, Math.Max(node.OutPorts.Count, 1)).Select(i => node.GetAstIdentifierForOutputIndex(i).Value).ToList();
            foreach (var output in outputs) values[output] = null;
            var inputs = new List<AssociativeNode>();
            foreach (var port in node.InPorts)
            {
                var connector = port.Connectors.FirstOrDefault();
                if (connector != null) inputs.Add(connector.Start.Owner.GetAstIdentifierForOutputIndex(connector.Start.Index));
                else inputs.Add(port.UsingDefaultValue ? port.DefaultValue : null);
            }
            try
            {
                foreach (var statement in node.BuildOutputAst(inputs) ?? Enumerable.Empty<AssociativeNode>()) Evaluate(statement);
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                node.Warning(e.Message);
                foreach (var output in outputs) values[output] = null;
            }
            node.CachedValue = new MirrorData(node.OutPorts.Count > 1 ? outputs.Select(o => values[o]).ToList() : values[outputs[0]]);
        }

        private object Evaluate(AssociativeNode node)
        {
            switch (node)
            {
                case BinaryExpressionNode assignment:
                    var identifier = assignment.LeftNode as IdentifierNode ?? throw new NotSupportedException("Only an identifier can be assigned to.");
                    return values[identifier.Value] = Evaluate(assignment.RightNode);
                case IdentifierNode identifierNode:
                    return values.TryGetValue(identifierNode.Value, out var value) ? value : null;
                case StringNode stringNode:
                    return stringNode.Value;
                case BooleanNode booleanNode:
                    return booleanNode.Value;
                case IntNode intNode:
                    return intNode.Value;
                case DoubleNode doubleNode:
                    return doubleNode.Value;
                case NullNode _:
                    return null;
                case ExprListNode list:
                    return list.Exprs.Select(Evaluate).ToList();
                case FunctionCallNode call:
                    var parameters = call.Method.GetParameters();
                    if (parameters.Length != call.FormalArguments.Count)
                        throw new ArgumentException(string.Format("{0} takes {1} arguments, not {2}.", call.Function.Value, parameters.Length, call.FormalArguments.Count));
                    var arguments = call.FormalArguments.Select((a, i) => Marshal(Evaluate(a), parameters[i].ParameterType)).ToArray();
                    return ToValue(call.Method.Invoke(null, arguments));
            }
            throw new NotSupportedException("The engine does not evaluate " + node.GetType().Name + ".");
        }

        /// <summary>
        /// Converts a value to a parameter type as the VM marshals it: a list into IEnumerable&lt;T&gt;,
        /// List&lt;T&gt;, IList&lt;T&gt; or T[] element by element, a number into another number type.
        /// </summary>
        private static object Marshal(object value, Type type)
        {
            if (value == null)
            {
                if (type.IsValueType) throw new ArgumentException("Null cannot be passed as " + type.Name + ".");
                return null;
            }
            if (type.IsInstanceOfType(value)) return value;
            var elementType = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.IsAssignableFrom(typeof(List<>).MakeGenericType(type.GetGenericArguments()[0])) ? type.GetGenericArguments()[0] : null;
            if (elementType != null && MirrorData.IsList(value))
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in (IEnumerable)value) list.Add(Marshal(item, elementType));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (value.GetType().IsPrimitive && type.IsPrimitive) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new ArgumentException(string.Format("A {0} cannot be passed as {1}.", value.GetType().Name, type.Name));
        }

        /// <summary>
        /// A function's enumerable result (not a string or dictionary) becomes a list of values.
        /// </summary>
        private static object ToValue(object result)
        {
            return MirrorData.IsList(result) ? ((IEnumerable)result).Cast<object>().Select(ToValue).ToList() : result;
        }
    }
}
