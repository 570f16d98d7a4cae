/*
 * Holds one expression string: Compile turns it into VM commands for an analyzer, and Check
 * evaluates those stored commands on the analyzer's current state, so Compile must run before
 * Check.
 */
using Eltatec.StockOptimizer2.Vm;
using Eltatec.StockOptimizer2.Vm.Compiler;
using Eltatec.StockOptimizer2.Trades;

namespace Eltatec.StockOptimizer2.Core {
    /// <summary>
    /// Check returns Undefined for a null result, and signal is never read.
    /// </summary>
    public class TextTradeSignal {
        public TextTradeSignal(string expr) {
            this.expr = expr;
        }

        public void Compile(Analyzer analyzer) {
            this.code = Expression.Compile(expr, analyzer);
        }

        public TradeBoolean Check(Analyzer analyzer) {
            object o = VmEvaluator.Evaluate(code, analyzer);
            if (o == null)
                return TradeBoolean.Undefined;

            // A non-null result that is not a boxed bool makes this cast throw
            // InvalidCastException.
            return (bool) o ? TradeBoolean.True : TradeBoolean.False;
        }

        public void Reset() {
            signal = false;
        }

        private string expr;
        private VmCommand[] code = null;

        private bool signal = false;
    }
}
