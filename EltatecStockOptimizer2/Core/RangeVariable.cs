/*
 * Three TradeVariable kinds that the optimizer steps through: a single fixed value, an arithmetic
 * range and an explicit list. Each follows the same protocol: Restart goes to the first value,
 * NextValue advances and reports whether a value remains, and ValueCount gives the total. Every
 * Clone returns a ConstantVariable holding the current value, which freezes one combination for a
 * run.
 */
using System;

using Eltatec.StockOptimizer2.Trades;

namespace Eltatec.StockOptimizer2.Core {
    public class ConstantVariable: TradeVariable {
        public ConstantVariable(string name, int value) : base(name) {
            this.value = value;
        }
        
        public override object Clone() {
            return new ConstantVariable(Name, value);
        }

        public override bool NextValue() {
            return false;
        }

        public override void Restart() {
        }

        public override int ValueCount {
            get {
                return 1;
            }
        }

        public override int Value {
            get {
                return value;
            }
        }

        private int value;
    }

    public class RangeVariable: TradeVariable  {
        public RangeVariable(string name, int start, int end, int step) : base(name) {
            // Bounds are stored ordered, so (10, 1, -3) becomes 1..10 step 3, giving 1, 4, 7, 10.
            this.start = Math.Min(start, end);
            this.end = Math.Max(start, end);
            // A negative step counts by its size, as the bounds are ordered; a step of 0 becomes 1.
            this.step = Math.Max(Math.Abs(step), 1);

            Restart();
        }
        
        public override object Clone() {
            return new ConstantVariable(Name, value);
        }

        /// <summary>
        /// After the last value, value moves past end and stays there until Restart: 10 + 3 = 13
        /// returns false.
        /// </summary>
        public override bool NextValue() {
            if (value>end)
                return false;
            
            value += step;
            return (value<=end);
        }

        public override void Restart() {
            value = start;
        }

        public override int ValueCount {
            get {
                // Integer division drops a partial last step: 1..10 step 4 gives 9/4 + 1 = 3
                // values, namely 1, 5 and 9.
                return (end-start) / step + 1;
            }
        }

        public override int Value {
            get {
                return value;
            }
        }

        private int start;
        private int end;
        private int step;

        private int value;
    }

    public class ValuesVariable : TradeVariable {
        public ValuesVariable(string name, int[] values) : base(name) {
            if (values == null || values.Length == 0)
                throw new ArgumentOutOfRangeException();
            this.values = values;

            Restart();
        }

        public override object Clone() {
            return new ConstantVariable(Name, values[index]);
        }

        /// <summary>
        /// Once index passes the last element NextValue returns false, and Restart must follow
        /// before Value is read again.
        /// </summary>
        public override bool NextValue() {
            if (index >= values.Length)
                return false;

            return (++index) < values.Length;
        }

        public override void Restart() {
            index = 0;
        }

        public override int ValueCount {
            get {
                return values.Length;
            }
        }

        public override int Value {
            get {
                return values[index];
            }
        }

        private int[] values;
        private int index;
    }
}
