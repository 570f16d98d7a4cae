namespace Eltatec.StockOptimizer2.Trades {
    /// <summary>
    /// A signal's three-valued result; Undefined while too few bars exist to compute it.
    /// </summary>
    public enum TradeBoolean {
        True,
        False,
        Undefined
    }
}
