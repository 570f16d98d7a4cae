/*
 * Base for a named integer variable that can be enumerated: Restart goes to the first value,
 * NextValue advances and returns false when none remain, and Clone copies it for one run.
 */
using Eltatec.StockOptimizer2.Core;

namespace Eltatec.StockOptimizer2.Trades {
    public abstract class TradeVariable: System.ICloneable {
        public abstract object Clone();

        public TradeVariable(string name) {
            this.name = name;
        }

        public abstract bool NextValue();
        public abstract void Restart();

        public abstract int ValueCount { get; }
        public abstract int Value { get; }

        public string Name {
            get {
                return name;
            }
        }

        private string name;
    }
}
