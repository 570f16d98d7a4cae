namespace Eltatec.StockOptimizer2.Trades {
    /// <summary>
    /// Sums the deals' results in points: the price move divided by scale, less spread, comission
    /// and the deal's swap.
    /// </summary>
    public class TradeReport {
        public TradeReport(TradeDeal[] deals, float scale, float spread, float comission) {
            foreach (TradeDeal deal in deals) {
                float move = deal.Type == TradeType.Long ? deal.OutPrice - deal.InPrice : deal.InPrice - deal.OutPrice;
                totalBalance += move / scale - spread - comission - deal.Swap;
            }
        }

        public float TotalBalance {
            get {
                return totalBalance;
            }
        }

        private float totalBalance = 0;
    }
}
