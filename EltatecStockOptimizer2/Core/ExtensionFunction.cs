/*
 * Supplies four analyzer functions, each tagged with a name and argument types by its Function
 * attribute and computed into a Vector: one picks among its own arguments by index, one forwards
 * to a named price series chosen by a mode number, one yields a fixed integer, and one rounds a
 * series to a number of decimal places. Each receives the analyzer, its argument array and the
 * result from an earlier call, which it may reuse.
 */
using System;

namespace Eltatec.StockOptimizer2.Core {
    [Function("switch", typeof(int))]
    public class SwitchFunction : Function  {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
            // The first argument selects which later argument to return: 0 gives parameters[1], 2
            // gives parameters[3].
            return (Vector) parameters[1 + ((int) parameters[0])];
        }
    }

    [Function("primary", typeof(int), typeof(int))]
    public class PrimaryFunction: Function {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
            // The eight series are looked up by name from the analyzer on first use and kept for
            // later calls.
            if ((open == null) || (low == null) || (high == null) || (close == null) || (volume == null) || (median == null) || (typical == null) || (weighted == null)) {
                open = analyzer["open"]; low = analyzer["low"]; high = analyzer["high"]; close = analyzer["close"];
                volume = analyzer["volume"]; median = analyzer["median"]; typical = analyzer["typical"]; weighted = analyzer["weighted"];
            }

            // Mode 0 to 7 picks open, low, high, close, volume, median, typical or weighted, and
            // the chosen function is computed with parameters[0] as its only argument.
            int mode = (int) parameters[1];
            switch(mode) {
                case 0: return analyzer.Compute(open, new object[] {parameters[0]});
                case 1: return analyzer.Compute(low, new object[] {parameters[0]});
                case 2: return analyzer.Compute(high, new object[] {parameters[0]});
                case 3: return analyzer.Compute(close, new object[] {parameters[0]});
                case 4: return analyzer.Compute(volume, new object[] {parameters[0]});
                case 5: return analyzer.Compute(median, new object[] {parameters[0]});
                case 6: return analyzer.Compute(typical, new object[] {parameters[0]});
                case 7: return analyzer.Compute(weighted, new object[] {parameters[0]});
            }
            
            return (Vector) parameters[1 + ((int) parameters[0])];
        }

        private Function open = null;
        private Function low = null;
        private Function high = null;
        private Function close = null;
        private Function volume = null;
        private Function median = null;
        private Function typical = null;
        private Function weighted = null;
    }

    [Function("number", typeof(int))]
    public class Number: Function {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
            // The vector is built only when no earlier result is passed in, so later calls return
            // it unchanged.
            if (result == null) {
                result = new Vector();
                result.Add((int) parameters[0]);
            }

            return result;
        }
    }

    [Function("round", typeof(int), typeof(int))]
    public class RoundFunction: Function {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
            Vector v = (Vector) parameters[0];
            // m is 10 raised to the digit count: with 2 digits, 1.23456 becomes
            // Math.Round(123.456)/100 = 1.23. A negative count such as -1 rounds to tens.
            // Math.Round sends midpoints to even, so 0.125 with 2 digits gives 0.12.
            double m = Math.Pow(10, (int) parameters[1]);

            // An empty input gives null instead of a vector.
            if (v.Size < 1)
                return null;

            if (result == null)
                result = new Vector();

            // Starting at result.Size appends only the elements added to the input since the last
            // call, and earlier rounded elements are kept.
            for (int i = result.Size; i < v.Size; i++)            
                result.Add((float) (Math.Round(v[i]*m)/m));                

            // Current is rounded on every call, whether or not new elements were appended.
            result.Current = (float) (Math.Round(v.Current*m)/m);
            return result;
        }
    }
}
