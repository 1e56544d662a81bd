// Stand-in of the Dynamo host: the associative AST (ProtoCore) that nodes build in BuildOutputAst, in the forms the engine evaluates.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ProtoCore.AST.AssociativeAST
{
    public abstract class AssociativeNode
    {
    }

    public class IdentifierNode : AssociativeNode
    {
        public IdentifierNode(string identName)
        {
            Value = identName;
        }

        public string Value { get; set; }
    }

    public class StringNode : AssociativeNode
    {
        public string Value { get; set; }
    }

    public class BooleanNode : AssociativeNode
    {
        public BooleanNode(bool value)
        {
            Value = value;
        }

        public bool Value { get; set; }
    }

    public class IntNode : AssociativeNode
    {
        public IntNode(long value)
        {
            Value = value;
        }

        public long Value { get; set; }
    }

    public class DoubleNode : AssociativeNode
    {
        public DoubleNode(double value)
        {
            Value = value;
        }

        public double Value { get; set; }
    }

    public class NullNode : AssociativeNode
    {
    }

    public class ExprListNode : AssociativeNode
    {
        public List<AssociativeNode> Exprs { get; set; } = new List<AssociativeNode>();
    }

    /// <summary>
    /// An assignment "LeftNode = RightNode"; the left side is an identifier.
    /// </summary>
    public class BinaryExpressionNode : AssociativeNode
    {
        /// <summary>
        /// There is no operator here, so every BinaryExpressionNode is taken as an assignment,
        /// unlike ProtoCore's node, which also carries an operator that decides what the expression
        /// does.
        /// </summary>
        public BinaryExpressionNode(AssociativeNode left, AssociativeNode right)
        {
            LeftNode = left;
            RightNode = right;
        }

        public AssociativeNode LeftNode { get; set; }
        public AssociativeNode RightNode { get; set; }
    }

    /// <summary>
    /// A call of a static (zero-touch) function, named "Class.Method" as the library knows it.
    /// </summary>
    public class FunctionCallNode : AssociativeNode
    {
        public IdentifierNode Function { get; set; }
        public List<AssociativeNode> FormalArguments { get; set; } = new List<AssociativeNode>();
        internal MethodInfo Method { get; set; }
    }

    public static class AstFactory
    {
        public static StringNode BuildStringNode(string str) => new StringNode { Value = str };
        public static BooleanNode BuildBooleanNode(bool value) => new BooleanNode(value);
        public static IntNode BuildIntNode(long value) => new IntNode(value);
        public static DoubleNode BuildDoubleNode(double value) => new DoubleNode(value);
        public static NullNode BuildNullNode() => new NullNode();
        public static AssociativeNode BuildExprList(List<AssociativeNode> nodes) => new ExprListNode { Exprs = nodes };

        public static BinaryExpressionNode BuildAssignment(AssociativeNode lhs, AssociativeNode rhs)
        {
            return new BinaryExpressionNode(lhs, rhs);
        }

        /// <summary>
        /// A call of the static method behind the delegate with the given arguments.
        /// </summary>
        public static AssociativeNode BuildFunctionCall(Delegate func, List<AssociativeNode> arguments)
        {
            var method = func.Method;
            if (!method.IsStatic)
                throw new ArgumentException("Only static methods can be called from the graph: " + method.Name);
            return new FunctionCallNode
            {
                Function = new IdentifierNode(method.DeclaringType.FullName + "." + method.Name),
                FormalArguments = arguments,
                Method = method
            };
        }

        public static AssociativeNode BuildFunctionCall<TRet>(Func<TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, TRet>(Func<T1, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, TRet>(Func<T1, T2, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, TRet>(Func<T1, T2, T3, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, TRet>(Func<T1, T2, T3, T4, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, T5, TRet>(Func<T1, T2, T3, T4, T5, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, T5, T6, TRet>(Func<T1, T2, T3, T4, T5, T6, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, T5, T6, T7, TRet>(Func<T1, T2, T3, T4, T5, T6, T7, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, T5, T6, T7, T8, TRet>(Func<T1, T2, T3, T4, T5, T6, T7, T8, TRet> func, List<AssociativeNode> arguments)
            => BuildFunctionCall((Delegate)func, arguments);
    }
}

namespace ProtoCore.NameProcessing
{
    /// <summary>
    /// The names of the variables that hold a node's outputs in the engine.
    /// </summary>
    internal static class NodeVariableNames
    {
        internal static string Preview(System.Guid nodeGuid) => "var_" + nodeGuid.ToString("N");
        internal static string Output(System.Guid nodeGuid, int index) => Preview(nodeGuid) + "_out" + index;
    }
}
