/*
 * For each window of period prices, computes (last price - mean) / (0.015 * mean absolute
 * deviation from the mean), or 0 when that deviation is 0. Finished windows are appended from
 * result.Size onward and the last value is recomputed on every call.
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("cci", typeof(int), typeof(Vector))]
    public class CCI:Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            int period = (int)parameters[0];
            Vector prices = parameters[1] as Vector;

            if (prices.Size < period)
                return null;

            if (result == null)
            {
                result = new Vector();
                // The first value covers prices 0 to period - 1.
                result.ArrayShift = period - 1;
            }

            // k is one past the window's end; e.g. period 3 and 5 prices give windows ending at
            // indexes 2, 3 and 4 on an empty result.
            for (int k = result.Size + period; k < prices.Size + 1; k++)
            {
                double typicalPrice = 0;
                int i;
                
                for (i = k - period; i < k; i++)
                    typicalPrice = typicalPrice + prices[i];
                typicalPrice = typicalPrice / period;

                double meandev = 0;
                for (i = k - period; i < k; i++)
                    meandev = meandev + Math.Abs(prices[i] - typicalPrice);
                meandev = meandev / period;

                if (meandev == 0)
                    result.Add(0);
                else
                    result.Add((float)((prices[k - 1] - typicalPrice) / (0.015 * meandev)));
            }

            if (result.Size > 0)
            {
                double typicalPrice = 0;
                int i;

                // Once the loop has filled the result, this window starts at prices.Size - period,
                // covering the last period prices.
                for (i = result.Size - 1; i < result.Size + period - 1; i++)
                    typicalPrice = typicalPrice + prices[i];
                typicalPrice = typicalPrice / period;

                double meandev = 0;
                for (i = result.Size - 1; i < result.Size + period - 1; i++)
                    meandev = meandev + Math.Abs(prices[i] - typicalPrice);
                meandev = meandev / period;

                if ( meandev == 0 )
                    result.Current = 0;
                else
                    result.Current = (float)((prices[prices.Size - 1] - typicalPrice) / (0.015 * meandev));
            }
                

            return result;

        }
    }
}
