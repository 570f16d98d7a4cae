using System;

namespace Eltatec.StockOptimizer2.Vm
{
    /// <summary>
    /// Runs compiled steps on a stack. A null operand, such as a call over too few bars, makes
    /// every operator and call over it null, and so the whole result.
    /// </summary>
    public class VmEvaluator
    {
        private VmEvaluator()
        {
        }

        /// <summary>
        /// Gives a bool, an int or a float; a Vector left as the result gives its Current.
        /// </summary>
        public static object Evaluate(VmCommand[] code, Analyzer analyzer)
        {
            object[] stack = new object[code.Length];
            int top = 0;

            foreach (VmCommand command in code)
            {
                switch (command.Operation)
                {
                    case VmOperation.Push:
                        stack[top++] = command.Operand;
                        break;

                    case VmOperation.Call:
                        object[] parameters = new object[command.Count];
                        top -= command.Count;
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            parameters[i] = stack[top + i];
                            // An int where the function declares a float is passed as a float.
                            if (parameters[i] is int && command.Types != null && i < command.Types.Length && command.Types[i] == typeof(float))
                                parameters[i] = (float) (int) parameters[i];
                        }
                        stack[top++] = analyzer.Compute((Function) command.Operand, parameters);
                        break;

                    case VmOperation.Negate:
                        if (stack[top - 1] != null)
                            stack[top - 1] = stack[top - 1] is int ? (object) (- (int) stack[top - 1]) : (float) - ToNumber(stack[top - 1]);
                        break;

                    case VmOperation.Not:
                        if (stack[top - 1] != null)
                            stack[top - 1] = !(bool) stack[top - 1];
                        break;

                    default:
                        object b = stack[--top];
                        object a = stack[top - 1];
                        stack[top - 1] = (a == null || b == null) ? null : Apply(command.Operation, a, b);
                        break;
                }
            }

            Vector vector = stack[0] as Vector;
            if (vector != null)
                return vector.Current;

            return stack[0];
        }

        /// <summary>
        /// int with int stays int for arithmetic; any float makes a float.
        /// </summary>
        private static object Apply(VmOperation operation, object a, object b)
        {
            if (operation == VmOperation.And)
                return (bool) a && (bool) b;
            if (operation == VmOperation.Or)
                return (bool) a || (bool) b;

            bool ints = a is int && b is int;
            double x = ToNumber(a);
            double y = ToNumber(b);

            switch (operation)
            {
                case VmOperation.Add:
                    return ints ? (object) ((int) a + (int) b) : (float) (x + y);
                case VmOperation.Subtract:
                    return ints ? (object) ((int) a - (int) b) : (float) (x - y);
                case VmOperation.Multiply:
                    return ints ? (object) ((int) a * (int) b) : (float) (x * y);
                case VmOperation.Divide:
                    return ints ? (object) ((int) a / (int) b) : (float) (x / y);
                case VmOperation.Less:
                    return x < y;
                case VmOperation.Greater:
                    return x > y;
                case VmOperation.LessOrEqual:
                    return x <= y;
                case VmOperation.GreaterOrEqual:
                    return x >= y;
                case VmOperation.Equal:
                    return x == y;
                default:
                    return x != y;
            }
        }

        /// <summary>
        /// A Vector stands for its Current.
        /// </summary>
        private static double ToNumber(object value)
        {
            Vector vector = value as Vector;
            if (vector != null)
                return vector.Current;

            return Convert.ToDouble(value);
        }
    }
}
