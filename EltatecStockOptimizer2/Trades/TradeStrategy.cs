/*
 * Pairs a set of optimization variables with the journal of deals produced under them. Clone makes
 * the per-run copy that the optimizer fills: each variable is cloned, and the copy gets a fresh
 * empty journal.
 */
using System;

using Eltatec.StockOptimizer2.Core;

namespace Eltatec.StockOptimizer2.Trades {
    public class TradeStrategy : System.ICloneable {
        public TradeStrategy(TradeVariable[] variables, TradeJournal journal) {
            if (variables == null || journal == null)
                throw new ArgumentNullException();

            this.variables = variables;
            this.journal = journal;
        }

        public TradeStrategy(TradeVariable[] variables) : this(variables, new TradeJournal()) {
        }

        public object Clone() {
            TradeVariable[] tempVariables = new TradeVariable[variables.Length];
            for (int i = 0; i < variables.Length; i++) {
                tempVariables[i] = (TradeVariable) variables[i].Clone();
            }

            return new TradeStrategy(tempVariables);
        }

        public TradeVariable[] Variables {
            get {
                return variables;
            }
        }

        /// <summary>
        /// Uses the default report: scale 0.0001, with no spread or commission.
        /// </summary>
        public float Balance {
            get {
                return journal.GetReport().TotalBalance;
            }
        }

        public TradeJournal Journal {
            get {
                return journal;
            }
        }

        /// <summary>
        /// True when every variable has one value, as after cloning variables of the kinds shown,
        /// which become ConstantVariables. Also true with no variables.
        /// </summary>
        public bool IsOptimized {
            get {
                foreach (TradeVariable v in variables) {
                    if (v.ValueCount != 1)
                        return false;
                }

                return true;
            }
        }

        public int this[string name] {
            get {
                foreach (TradeVariable v in variables) {
                    if (v.Name == name)
                        return v.Value;
                }

                // An unknown name gives 0, the same as a variable whose value is 0. The first
                // variable with a matching name wins.
                return 0;
            }
        }

        private TradeVariable[] variables;
        private TradeJournal journal;
    }
}
