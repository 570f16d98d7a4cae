/*
 * Implements a trade whose start and end conditions and whose SL, TP, TS and max-time settings are
 * text expressions. Setup substitutes each strategy variable's value for its $name in all six
 * texts. It compiles the two conditions against the analyzer and evaluates the four settings once
 * into numbers. Start and End then run the compiled conditions against the analyzer and map the
 * result to a TradeBoolean. Setup must run before Start or End, and it is repeated for each
 * combination, replacing the compiled code and values.
 */
using System;
using System.Text.RegularExpressions;

using Eltatec.StockOptimizer2.Vm;
using Eltatec.StockOptimizer2.Vm.Compiler;
using Eltatec.StockOptimizer2.Trades;

namespace Eltatec.StockOptimizer2.Core {
    public class TextTrade : Trade {
        /// <summary>
        /// Without a max-time expression the limit is "0", which the optimizer treats as no limit.
        /// </summary>
        public TextTrade(TradeType type, string start, string end, string sl, string tp, string ts) : this(type, start, end, sl, tp, ts, "0") {
        }

        public TextTrade(TradeType type, string start, string end, string sl, string tp, string ts, string maxTime) {
            this.type = type;
            this.start = start; this.end = end;
            this.tp = tp; this.sl = sl; this.ts = ts; this.maxTime = maxTime;
        }

        public override void Setup(TradeStrategy strategy, Analyzer analyzer) {
            if (strategy == null)
                throw new ArgumentNullException();

            string s = start;
            string e = end;
            string _sl = sl;
            string _tp = tp;
            string _ts = ts;
            string _maxTime = maxTime;
            foreach(TradeVariable v in strategy.Variables) {
                // Only the whole name is replaced, so with variables "a" and "ab", "$a" leaves "$ab".
                string name = @"\$" + Regex.Escape(v.Name) + @"\b";
                // Values replace text before compilation, so $period with value 14 compiles as the
                // literal 14.
                s = Regex.Replace(s, name, v.Value.ToString());
                e = Regex.Replace(e, name, v.Value.ToString());
                _sl = Regex.Replace(_sl, name, v.Value.ToString());
                _tp = Regex.Replace(_tp, name, v.Value.ToString());
                _ts = Regex.Replace(_ts, name, v.Value.ToString());
                _maxTime = Regex.Replace(_maxTime, name, v.Value.ToString());
            }

            // Only the two conditions are compiled with the analyzer. The four settings below get
            // null, so they are evaluated once and stay fixed for the run.
            this.startCode = Expression.Compile(s, analyzer);
            this.endCode = Expression.Compile(e, analyzer);

            // Convert turns a null result into 0. A MaxTime expression giving 2.5 becomes 2, since
            // Convert.ToInt32 rounds to even.
            slValue = Convert.ToSingle(VmEvaluator.Evaluate(Expression.Compile(_sl, null), null));
            tpValue = Convert.ToSingle(VmEvaluator.Evaluate(Expression.Compile(_tp, null), null));
            tsValue = Convert.ToSingle(VmEvaluator.Evaluate(Expression.Compile(_ts, null), null));
            maxTimeValue = Convert.ToInt32(VmEvaluator.Evaluate(Expression.Compile(_maxTime, null), null));
        }

        public override TradeBoolean Start(Analyzer analyzer) {
            // A null result means the condition cannot be decided yet and becomes Undefined. Any
            // other result must be a bool, or the cast throws.
            object o = VmEvaluator.Evaluate(startCode, analyzer);
            if (o == null)
                return TradeBoolean.Undefined;

            if (!(bool) o)
                return TradeBoolean.False;

            return TradeBoolean.True;
        }

        public override TradeBoolean End(Analyzer analyzer) {
            object o = VmEvaluator.Evaluate(endCode, analyzer);
            if (o == null)
                return TradeBoolean.Undefined;

            if (!(bool) o)
                return TradeBoolean.False;

            return TradeBoolean.True;
        }

        public override TradeType Type {
            get {
                return type;
            }
        }

        public override float SL {
            get {
                return slValue;
            }
        }

        public override float TP {
            get {
                return tpValue;
            }
        }

        public override float TS {
            get {
                return tsValue;
            }
        }

        public override int MaxTime {
            get {
                return maxTimeValue;
            }
        }

        private TradeType type;
        private string start;
        private string end;
        private string sl;
        private string tp;
        private string ts;
        private string maxTime;

        private VmCommand[] startCode = null;
        private VmCommand[] endCode = null;
        
        private float slValue = 0;
        private float tpValue = 0;
        private float tsValue = 0;
        private int maxTimeValue = 0;
    }
}
