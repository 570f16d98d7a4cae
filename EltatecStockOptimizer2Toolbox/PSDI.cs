/*
 * PSDI and MSDI give per-bar directional movement as a percentage of the true range, with the
 * three inputs aligned at their ends. PSDI takes the rise in high from the bar before when high
 * rose, and 0 otherwise. The true range is the largest of high - low, high - previous close and
 * previous close - low, as in TR. Each call appends finished bars and then recomputes the last
 * one; no averaging is done.
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    /// <summary>
    /// Parameters: low, high, close, in that order, as for tr; msdi takes the same.
    /// </summary>
    [Function("psdi", typeof(Vector), typeof(Vector), typeof(Vector))]
    public class PSDI : Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            Vector low = parameters[0] as Vector;
            Vector high = (Vector)parameters[1];
            Vector close = parameters[2] as Vector;

            int size = Math.Min(Math.Min(low.Size, high.Size), close.Size);

            if (size < 2)
                return null;

            if (result == null)
            {
                // The result is sized from the smallest input capacity.
                result = new Vector(Math.Min(Math.Min(low.Capacity, high.Capacity), close.Capacity));
                // The first value needs a previous bar, so it belongs to bar 1.
                result.ArrayShift = 1;
            }

            // E.g. high 10 then 12, low 9, previous close 10: true range max(3, 2, 1) = 3, value
            // (12 - 10) / 3 * 100 ≈ 66.7.
            for (int i = result.Size + 1; i < size; i++)
            {
                if ( high[high.Size - size + i] > high[high.Size-size+i-1])
                {
                    float v = Math.Max(Math.Max(high[high.Size - size + i] - low[low.Size - size + i], high[high.Size - size + i] - close[close.Size - size + i - 1]), close[close.Size - size + i - 1] - low[low.Size - size + i]);
                    result.Add((high[high.Size - size + i] - high[high.Size - size + i - 1]) / v * 100);
                }
                else
                    result.Add(0);
            }

            // The last bar compares Current values with index Size - 2, the bar before.
            if (high.Current > high[high.Size - 2])
            {
                float v = Math.Max(Math.Max(high.Current - low.Current, high.Current - close[close.Size - 2]), close[close.Size - 2] - low.Current);
                result.Current = (high.Current - high[high.Size - 2]) / v * 100;
            }
            else
                result.Current = 0;

            return result;
        }
    }

    [Function("msdi", typeof(Vector), typeof(Vector), typeof(Vector))]
    public class MSDI : Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            Vector low = (Vector)parameters[0];
            Vector high = (Vector)parameters[1];
            Vector close = (Vector)parameters[2];

            int size = Math.Min(Math.Min(low.Size, high.Size), close.Size);

            if (size < 2)
                return null;

            if (result == null)
            {
                result = new Vector();
                result.ArrayShift = 1;
            }

            // E.g. low 9 then 8, high 10, previous close 9.5: true range max(2, 0.5, 1.5) = 2,
            // value (9 - 8) / 2 * 100 = 50.
            for (int i = result.Size + 1; i < size; i++)
            {
                // Counts a fall in the first parameter, the low; a bar whose low did not fall gives 0.
                if (low[low.Size - size + i] < low[low.Size - size + i - 1])
                {
                    float v = Math.Max(Math.Max(high[high.Size - size + i] - low[low.Size - size + i], high[high.Size - size + i] - close[close.Size - size + i - 1]), close[close.Size - size + i - 1] - low[low.Size - size + i]);
                    result.Add((low[low.Size - size + i-1] - low[low.Size - size + i]) / v * 100);
                }
                else
                    result.Add(0);
            }

            // The last bar uses low[low.Size - 2] and close[close.Size - 2] as the previous bar's
            // values.
            if (low.Current < low[low.Size - 2])
            {
                float v = Math.Max(Math.Max(high.Current - low.Current, high.Current - close[close.Size - 2]), close[close.Size - 2] - low.Current);
                result.Current = (low[low.Size - 2]-low.Current) / v * 100;
            }
            else
                result.Current = 0;

            return result;
        }
    }
}
