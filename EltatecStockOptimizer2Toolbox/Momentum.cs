/*
 * Gives each price as a percentage of the price period bars earlier, e.g. 110 against 100 gives
 * 110. Output starts at bar period, hence its ArrayShift, and the last value is recomputed from
 * prices.Current on every call.
 */
namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("momentum")]
    public class Momentum:Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            Vector prices = parameters[0] as Vector;
            int period = (int)parameters[1];

            if (prices.Size < period + 1)
                return null;

            if (result == null)
            {
                result = new Vector();
                result.ArrayShift = period;
            }

            for (int i = result.Size + period; i < prices.Size; i++)
                result.Add((float)(prices[i] / prices[i - period] * 100.0));

            result.Current = (float)(prices.Current / prices[prices.Size - period - 1] * 100.0);

            return result;

        }
    }
}
