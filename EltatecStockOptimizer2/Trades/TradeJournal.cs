/*
 * Records simulated deals and summarizes them. A TradeDeal holds one position's entry, exit,
 * accumulated swap, extreme prices and flags telling why it closed. A TradeJournal keeps deals in
 * the order added and builds a TradeReport from a snapshot of them with a chosen scale, spread and
 * commission.
 */
using System;
using Eltatec.StockOptimizer2.Core;

namespace Eltatec.StockOptimizer2.Trades {
    public class TradeDeal {
        public TradeDeal(TradeType type, long inTime, float inPrice, long outTime, float outPrice) {
            this.type = type;
            this.inTime = inTime;
            this.inPrice = inPrice;
            this.outTime = outTime;
            this.outPrice = outPrice;
            // Both extremes stay equal to the entry price until a tick moves them.
            this._drawdown = inPrice;
            this._drawup = inPrice;
            this._closeFromSL = false;
            this._changeTS = false;
            this._closeTP = false;
            this._closeCondition = false;
        }

        /// <summary>
        /// Exit time and price start equal to entry and are overwritten when the deal closes.
        /// </summary>
        public TradeDeal(TradeType type, long inTime, float inPrice) : this (type, inTime, inPrice, inTime, inPrice) {
        }

        public long InTime {
            get {
                return inTime;
            }
        }

        public long OutTime {
            get {
                return outTime;
            }
            set {
                outTime = value;
            }
        }

        public float InPrice {
            get {
               return inPrice;
            }
        }

        public float OutPrice {
            get {
                return outPrice;
            }
            set {
                outPrice = value;
            }
        }

        /// <summary>
        /// Grows by the daily charge the optimizer adds and is subtracted from open profit.
        /// </summary>
        public float Swap {
            get {
                return swap;
            }
            set {
                swap = value;
            }
        }

        public TradeType Type {
            get {
                return type;
            }
        }

        public float DrawDown {
            get {
                return _drawdown;
            }
            set {
                _drawdown = value;
            }
        }

        public float DrawUp {
            get {
                return _drawup;
            }
            set {
                _drawup = value;
            }
        }

        /// <summary>
        /// The optimizer sets at most one of CloseCondition, CloseTakeProfit and CloseFromStopLoss,
        /// and a close by a moved trailing stop leaves all three false.
        /// </summary>
        public bool CloseFromStopLoss {
            get {
                return _closeFromSL;
            }
            set {
                _closeFromSL = value;
            }
        }

        /// <summary>
        /// Set when the trailing stop moves, and cleared when the deal closes by condition or take
        /// profit.
        /// </summary>
        public bool ChangeTrailingStop {
            get {
                return _changeTS;
            }
            set {
                _changeTS = value;
            }
        }

        public bool CloseTakeProfit {
            get {
                return _closeTP;
            }
            set {
                _closeTP = value;
            }
        }

        public bool CloseCondition {
            get {
                return _closeCondition;
            }
            set {
                _closeCondition = value;
            }
        }

        private long inTime;
        private long outTime;
        private float inPrice;
        private float outPrice;
        private float swap = 0f;
        private TradeType type;

	    private float _drawdown;
        private float _drawup;

        private bool _closeFromSL;
        private bool _changeTS;
        private bool _closeTP;
        private bool _closeCondition;
    }

    public class TradeJournal: ICloneable {
        /// <summary>
        /// ArrayList.Clone is shallow, so both journals share the same TradeDeal objects.
        /// </summary>
        public object Clone() {
            TradeJournal t = new TradeJournal();
            t.journal = (System.Collections.ArrayList) this.journal.Clone();
            return t;
        }

        public void Add(TradeDeal deal) {
            journal.Add(deal);
        }

        public void Clear() {
            journal.Clear();
        }

        public TradeReport GetReport(float scale, float spread, float comission) {
            // The report works on an array copy, so deals added later do not change it.
            return new TradeReport((TradeDeal[]) journal.ToArray(typeof(TradeDeal)), scale, spread, comission);
        }

        public TradeReport GetReport() {
            // Scale 0.0001 with no spread or commission, the report the optimizer ranks strategies
            // by.
            return GetReport(0.0001f, 0, 0);
        }

        public int Size {
            get {
                return journal.Count;
            }
        }

        public TradeDeal this[int index] {
            get {
                return (TradeDeal) journal[index];
            }
        }

        private System.Collections.ArrayList journal = new System.Collections.ArrayList();
    }
}
