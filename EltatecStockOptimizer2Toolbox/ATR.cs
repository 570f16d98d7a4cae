/*
 * TR turns low, high and close (parameters 0, 1, 2) into a true-range series: per bar the largest
 * of high - low, high - previous close and previous close - low, with the first bar using high -
 * low alone. ATR averages that series with the analyzer's ma function, method 0, over the period
 * in parameter 3. Each call appends missing bars and then recomputes the last one.
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    public class TR : Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            Vector high = (Vector)parameters[1];
            Vector low = (Vector)parameters[0];
            Vector close = (Vector)parameters[2];

            // Inputs are aligned at their ends: e.g. with high 12, low 10 and close 11 bars, size
            // is 10 and i = 0 reads high[2], low[0] and close[1].
            int size = Math.Min(Math.Min(close.Size, high.Size), low.Size);

            if (size == 0)
                return null;

            if (result == null)
                result = new Vector();

            for (int i = result.Size; i < size; i++)
            {
                if (result.Size == 0)
                {
                    result.Add(high[high.Size - size + i] - low[low.Size - size + i]);
                }
                else
                {
                    float v = float.MinValue;

                    float a = high[high.Size - size + i] - low[low.Size - size + i];

                    if (a > v)
                        v = a;

                    a = high[high.Size - size + i] - close[close.Size - size + i - 1];
                    if (a > v)
                        v = a;

                    a = close[close.Size - size + i - 1] - low[low.Size - size + i];
                    if (a > v)
                        v = a;

                    result.Add(v);
                }
            }
            // The last bar is recomputed from the Current values and close[close.Size - 2], the
            // close before it.
            if (result.Size == 1)
            {
                result.Current = high.Current - low.Current;
            }
            else
            {
                float v = float.MinValue;
                float a = high.Current - low.Current;

                if (a > v)
                    v = a;

                a = high.Current - close[close.Size - 2];

                if (a > v)
                    v = a;

                a = close[close.Size - 2] - low.Current;

                if (a > v)
                    v = a;

                result.Current = v;
            }
            return result;
        }
    }

    [Function("atr", typeof(Vector), typeof(Vector), typeof(Vector), typeof(int))]
    public class ATR : Function
    {
        private Function tr = null;
        private Function ma = null;

        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            if (tr == null || ma == null)
            {
                ma = analyzer["ma"];
                tr = analyzer["tr"];
            }

            // ma takes period, method and values in that order.
            return analyzer.Compute(ma,parameters[3],0, analyzer.Compute(tr,parameters[0],parameters[1],parameters[2]) );
 
        }
    }
}
