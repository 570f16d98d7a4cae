/*
 * Direction of a deal: Long gains as the price rises, Short as it falls.
 */
namespace Eltatec.StockOptimizer2.Trades {
    public enum TradeType {
        Long,
        Short
    }
}
