/*
 * Turns an expression's text into a postfix list of VmCommand steps for VmEvaluator by recursive
 * descent, with one parse method per precedence level from ParseOr down to ParsePrimary. All the
 * methods share one cursor, position, over text, which Accept moves forward, and they append to
 * the same code list, always parsing operands before emitting their operator. Numbers become Push
 * steps holding an int or a float. Names are resolved through the analyzer at compile time into
 * Call steps with their argument count and declared types. Compile runs the parse once and rejects
 * any text left over.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Eltatec.StockOptimizer2.Vm.Compiler
{
    /// <summary>
    /// Compiles an expression to steps for VmEvaluator. Lowest precedence first:
    /// expr := and ("||" and)*; and := cmp ("&&" cmp)*; cmp := sum [("&lt;"|"&gt;"|"&lt;="|"&gt;="|"=="|"!=") sum];
    /// sum := product (("+"|"-") product)*; product := unary (("*"|"/") unary)*;
    /// unary := ("-"|"!") unary | primary; primary := number | name "(" [expr ("," expr)*] ")" | "(" expr ")".
    /// </summary>
    public class Expression
    {
        /// <summary>
        /// Instances exist only inside Compile, one per expression, because position and code build
        /// up as parsing goes.
        /// </summary>
        private Expression(string text, Analyzer analyzer)
        {
            this.text = text;
            this.analyzer = analyzer;
        }

        /// <summary>
        /// Names are looked up once in the analyzer; an unknown name, or a call with no analyzer,
        /// throws ArgumentException, and a misplaced character FormatException with its position.
        /// </summary>
        public static VmCommand[] Compile(string expr, Analyzer analyzer)
        {
            Expression expression = new Expression(expr, analyzer);
            // Parsing starts at the lowest precedence, and each level parses its operands before
            // emitting its operator, so the code comes out in postfix order: "1 + 2 * 3" gives
            // Push 1, Push 2, Push 3, Multiply, Add.
            expression.ParseOr();
            // Whatever the parse leaves unread may only be whitespace. For "1 2" the parse stops
            // after 1, and the 2 raises FormatException at position 2.
            expression.SkipSpaces();
            if (expression.position < expression.text.Length)
                throw expression.Unexpected();

            return (VmCommand[]) expression.code.ToArray(typeof(VmCommand));
        }

        private void ParseOr()
        {
            ParseAnd();
            // The loop makes || left-associative: "a || b || c" emits a, b, Or, c, Or. No operand
            // is skipped, so the evaluator always computes both sides.
            while (Accept("||"))
            {
                ParseAnd();
                Emit(VmOperation.Or);
            }
        }

        private void ParseAnd()
        {
            ParseCompare();
            while (Accept("&&"))
            {
                ParseCompare();
                Emit(VmOperation.And);
            }
        }

        private void ParseCompare()
        {
            ParseSum();

            VmOperation operation;
            // Two-character operators are tried first, because testing "<" first would consume the
            // '<' of "<=" and leave '=' where an operand is due.
            if (Accept("<="))
                operation = VmOperation.LessOrEqual;
            else if (Accept(">="))
                operation = VmOperation.GreaterOrEqual;
            else if (Accept("=="))
                operation = VmOperation.Equal;
            else if (Accept("!="))
                operation = VmOperation.NotEqual;
            else if (Accept("<"))
                operation = VmOperation.Less;
            else if (Accept(">"))
                operation = VmOperation.Greater;
            else
                return;

            // Only one comparison is taken per level. In "1 < 2 < 3" the second '<' is left to the
            // callers, none of which accept it, so Compile throws there.
            ParseSum();
            Emit(operation);
        }

        private void ParseSum()
        {
            ParseProduct();
            // Repeated operators fold to the left: "10 - 4 - 5" emits 10, 4, Subtract, 5, Subtract
            // and gives 1, not 11.
            while (true)
            {
                if (Accept("+"))
                {
                    ParseProduct();
                    Emit(VmOperation.Add);
                }
                else if (Accept("-"))
                {
                    ParseProduct();
                    Emit(VmOperation.Subtract);
                }
                else
                    return;
            }
        }

        private void ParseProduct()
        {
            ParseUnary();
            while (true)
            {
                if (Accept("*"))
                {
                    ParseUnary();
                    Emit(VmOperation.Multiply);
                }
                else if (Accept("/"))
                {
                    ParseUnary();
                    Emit(VmOperation.Divide);
                }
                else
                    return;
            }
        }

        private void ParseUnary()
        {
            // Unary operators recurse before emitting, so they bind tighter than any binary
            // operator: "-2 + 1" negates 2 and then adds, giving -1. There are no signed literals;
            // "-3.5" is Push 3.5 followed by Negate.
            if (Accept("-"))
            {
                ParseUnary();
                Emit(VmOperation.Negate);
            }
            else if (Accept("!"))
            {
                ParseUnary();
                Emit(VmOperation.Not);
            }
            else
                ParsePrimary();
        }

        private void ParsePrimary()
        {
            // A parenthesized part restarts at the lowest precedence and must close with ")", or
            // FormatException follows.
            if (Accept("("))
            {
                ParseOr();
                Expect(")");
                return;
            }

            // The failed Accept above has already skipped whitespace, so position is at the first
            // character of the operand.
            int start = position;
            if (position < text.Length && char.IsDigit(text[position]))
            {
                while (position < text.Length && char.IsDigit(text[position]))
                    position++;
                // A '.' belongs to the number only when a digit follows it. The literal is then
                // pushed as a float, otherwise as an int, and that type decides between int and
                // float arithmetic in VmEvaluator: "7 / 2" gives 3, "7.0 / 2" gives 3.5. In "7."
                // the '.' stays unread and causes FormatException.
                if (position + 1 < text.Length && text[position] == '.' && char.IsDigit(text[position + 1]))
                {
                    position++;
                    while (position < text.Length && char.IsDigit(text[position]))
                        position++;
                    code.Add(new VmCommand(VmOperation.Push, float.Parse(text.Substring(start, position - start), CultureInfo.InvariantCulture)));
                }
                else
                    code.Add(new VmCommand(VmOperation.Push, int.Parse(text.Substring(start, position - start), CultureInfo.InvariantCulture)));
                return;
            }

            // A name is made of letters, digits and underscores, and it never starts with a digit
            // because the branch above takes those. Any other character, such as the '$' in
            // "close(1) > $sl", leaves the name empty and raises FormatException at position 11.
            while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
                position++;
            if (position == start)
                throw Unexpected();

            string name = text.Substring(start, position - start);
            // The name is resolved before "(" is checked. An unknown name throws ArgumentException
            // even without parentheses, while a known name written bare, as in "close > 1", fails
            // at Expect with FormatException. With no analyzer every name is unknown.
            Function function = analyzer == null ? null : analyzer[name];
            if (function == null)
                throw new ArgumentException("Unknown function '" + name + "'");

            Expect("(");
            // Arguments are full expressions separated by commas, each leaving one value on the
            // stack. count tells the evaluator how many values to pop; "f()" gives 0.
            int count = 0;
            if (!Accept(")"))
            {
                do
                {
                    ParseOr();
                    count++;
                } while (Accept(","));
                Expect(")");
            }

            // The attribute is read from the function's runtime type. Without it the step carries
            // no types, and VmEvaluator then passes int arguments unchanged.
            FunctionAttribute attribute = Attribute.GetCustomAttribute(function.GetType(), typeof(FunctionAttribute)) as FunctionAttribute;
            code.Add(new VmCommand(VmOperation.Call, function, count, attribute == null ? null : attribute.Types));
        }

        /// <summary>
        /// Operator steps carry no operand, since their inputs come from the stack at run time.
        /// </summary>
        private void Emit(VmOperation operation)
        {
            code.Add(new VmCommand(operation, null));
        }

        private void SkipSpaces()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
                position++;
        }

        /// <summary>
        /// Whitespace is skipped even when the token does not match, so later checks start at the
        /// next real character. The match is ordinal and case-sensitive.
        /// </summary>
        private bool Accept(string token)
        {
            SkipSpaces();
            if (string.CompareOrdinal(text, position, token, 0, token.Length) != 0)
                return false;

            position += token.Length;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
                throw Unexpected();
        }

        /// <summary>
        /// The message gives the position of the offending character. For an empty expression it
        /// reports the end of the expression at position 0.
        /// </summary>
        private Exception Unexpected()
        {
            if (position >= text.Length)
                return new FormatException("Unexpected end of expression at position " + position);

            return new FormatException("Unexpected '" + text[position] + "' at position " + position);
        }

        private string text;
        private int position = 0;
        private Analyzer analyzer;
        /// <summary>
        /// Steps in postfix order, all VmCommand, which Compile copies into an array.
        /// </summary>
        private ArrayList code = new ArrayList();
    }
}
