/*
 * Abstract trade rule for the optimizer: Setup binds it to a strategy's values, Start and End give
 * tri-state conditions, and the properties give direction and fixed stop settings.
 */
using Eltatec.StockOptimizer2.Core;

namespace Eltatec.StockOptimizer2.Trades {
    public abstract class Trade {
        public abstract void Setup(TradeStrategy strategy, Analyzer analyzer);
        public abstract TradeBoolean Start(Analyzer analyzer);
        public abstract TradeBoolean End(Analyzer analyzer);

        public abstract TradeType Type { get; }
        public abstract float SL { get; }
        public abstract float TP { get; }
        public abstract float TS { get; }
        public abstract int MaxTime { get; }
    }
}
