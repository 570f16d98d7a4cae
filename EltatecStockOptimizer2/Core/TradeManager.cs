/*
 * Holds one trade's simulation state during an optimizer run: the open deal, a pending start time,
 * the arming flag and the trailing-stop state. Start decides entry, the Recalcul methods update
 * the deal's extreme prices and the trailing stop on each tick, and End checks the exit condition.
 * The optimizer sets and resets the public state directly between runs.
 */
using System;

using Eltatec.StockOptimizer2.Trades;

namespace Eltatec.StockOptimizer2.Core {
    public class TradeManager {
        public TradeManager(Trade trade) {
            if (trade == null)
                throw new ArgumentNullException();

            this.trade = trade;
        }

        /// <summary>
        /// Entry needs an armed manager. While it is unarmed, a tick with Start False and End
        /// defined arms it and returns false, so the first call never enters. For example, on tick
        /// 1 Start False and End False arm it; on tick 2 Start True returns true and disarms it
        /// until Start is False again.
        /// </summary>
        public bool Start(Analyzer analyzer) {
            if (!canTrade) {
                canTrade = trade.Start(analyzer) == TradeBoolean.False && trade.End(analyzer) != TradeBoolean.Undefined;
                return false;
            }
                
            if (trade.Start(analyzer) == TradeBoolean.True) {
                canTrade = false;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// A long tracks the lowest price, and a short tracks the highest price plus spread, the
        /// cost of buying back. Both start at the entry price.
        /// </summary>
        public void RecalculDrawDown(float price, float spread) {
            if (Trade.Type == TradeType.Long)
                Deal.DrawDown = Math.Min(Deal.DrawDown, price);
            else
                Deal.DrawDown = Math.Max(Deal.DrawDown, price + spread);
        }

        /// <summary>
        /// The mirror of drawdown: a long tracks the highest price, and a short tracks the lowest
        /// price plus spread.
        /// </summary>
        public void RecalculDrawUp(float price, float spread) {
            if (Trade.Type == TradeType.Long)
                Deal.DrawUp = Math.Max(Deal.DrawUp, price);
            else
                Deal.DrawUp = Math.Min(Deal.DrawUp, price + spread);
        }

        /// <summary>
        /// Trailing works in points. Once round(balance) reaches TS minus spread it starts, and
        /// StopLoss becomes TS − round(balance), so the optimizer closes when profit falls TS below
        /// that tick's level. TS 20, spread 2 and balance 18.4 give 18 ≥ 18 and StopLoss 2, closing
        /// at f ≤ −2; at balance 50 StopLoss is −30, closing at f ≤ 30.
        /// </summary>
        public bool RecalculateTralling(float close, float spread, float balance) {
            if (trade.TS != 0) {
                if (TrallingEnable) {                
                    if (trade.Type == TradeType.Long) {
                        // The stop is re-based only when close makes a new high for a long or a
                        // new low for a short, equal included, and the move is flagged on the
                        // deal.
                        if (TrallingPrice <= close) {
                            TrallingPrice = close;
                            StopLoss = - (float) Math.Round(balance) + trade.TS;
                            Deal.ChangeTrailingStop = true;
                            return true;
                        }
                    } else {
                        if (TrallingPrice >= close) {
                            TrallingPrice = close;
                            StopLoss = - (float) Math.Round(balance) + trade.TS;
                            Deal.ChangeTrailingStop = true;
                            return true;
                        }
                    }
                } else {
                    // spread arrives in points from the optimizer, so it lowers the threshold for
                    // starting.
                    if (Math.Round(balance) >= trade.TS - spread) {
                        TrallingEnable = true;
                        TrallingPrice = close;
                        StopLoss = - (float) Math.Round(balance) + trade.TS;
                        return true;
                    }
                }
            }

            return false;
        }

        public bool End(Analyzer analyzer) {
            // Undefined counts as not ending.
            return trade.End(analyzer) == TradeBoolean.True;
        }

        public Trade Trade {
            get {
                return trade;
            }
        }

        public TradeDeal Deal {
            get {
                return deal;
            }
            set {
                deal = value;
            }
        }

        public long StartTime {
            get {
                return startTime;
            }
            set {
                startTime = value;
            }
        }

        public bool CanTrade {
            get {
                return canTrade;
            }
            set {
                canTrade = value;
            }
        }
        
        public bool TrallingEnable {
            get {
                return trallingEnable;
            }
            set {
                trallingEnable = value;
            }
        }

        public float TrallingPrice {
            get {
                return trallingPrice;
            }
            set {
                trallingPrice = value;
            }
        }

        public float StopLoss {
            get {
                return stopLoss;
            }
            set {
                stopLoss = value;
            }
        }

        /// <summary>
        /// Starts false, so a manager must be armed before its first entry.
        /// </summary>
        private bool canTrade;
        private bool trallingEnable = false;

        private Trade trade;
        private TradeDeal deal = null;

        private float trallingPrice;

        private float stopLoss;

        private long startTime = 0;
    }
}
