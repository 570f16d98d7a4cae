/*
 * RawFI multiplies each bar's volume by the change in close from the bar before, with both series
 * aligned at their ends. FI feeds close and volume from parameters 2 and 3 to RawFI, then averages
 * its output with the analyzer's ma function, passing period (parameter 0) and method (parameter
 * 1).
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    public class RawFI : Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            Vector close = parameters[0] as Vector;
            Vector volume = parameters[1] as Vector;

            int size = Math.Min(close.Size, volume.Size);

            if (size < 2)
                return null;

            if (result == null)
            {
                result = new Vector();
                result.ArrayShift = 1;
            }

            // Entry n belongs to bar n + 1, so i starts at result.Size + 1; e.g. an empty result
            // and size 4 give entries for bars 1, 2 and 3.
            for (int i = result.Size + 1; i < size; i++)
            {
                if (i == 0)
                    result.Add(0);
                else
                    result.Add(volume[volume.Size - size + i] * (close[close.Size - size + i] - close[close.Size - size + i - 1]));
            }
            result.Current = volume.Current * (close.Current - close[close.Size - 2]);
            return result;
        }
    }
    
    [Function("fi", typeof(int), typeof(int), typeof(Vector), typeof(Vector))]
    public class FI : Function
    {
        Function ma = null;
        Function rawfi = null;
        
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            if ( rawfi == null || ma == null )
            {
                rawfi = analyzer["rawfi"];
                ma = analyzer["ma"];
            }

            int period = (int)parameters[0];

            result = analyzer.Compute(ma, period, parameters[1], analyzer.Compute(rawfi, parameters[2], parameters[3]));

            if ( result == null )
                return null;

            // One bar lost to RawFI plus period - 1 lost to the average give a shift of period.
            result.ArrayShift = period;

            return result;

        }
    }
}
