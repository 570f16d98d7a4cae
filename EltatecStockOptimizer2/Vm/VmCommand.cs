using System;

namespace Eltatec.StockOptimizer2.Vm
{
    public enum VmOperation
    {
        Push,
        Call,
        Negate,
        Not,
        Add,
        Subtract,
        Multiply,
        Divide,
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual,
        Equal,
        NotEqual,
        And,
        Or
    }

    /// <summary>
    /// One compiled step. Push carries its number as Operand; Call carries the Function as
    /// Operand, its argument count and the parameter types of its FunctionAttribute.
    /// </summary>
    public class VmCommand
    {
        public VmCommand(VmOperation operation, object operand, int count, Type[] types)
        {
            this.operation = operation;
            this.operand = operand;
            this.count = count;
            this.types = types;
        }

        public VmCommand(VmOperation operation, object operand) : this(operation, operand, 0, null)
        {
        }

        public VmOperation Operation
        {
            get { return operation; }
        }

        public object Operand
        {
            get { return operand; }
        }

        public int Count
        {
            get { return count; }
        }

        public Type[] Types
        {
            get { return types; }
        }

        private VmOperation operation;
        private object operand;
        private int count;
        private Type[] types;
    }
}
