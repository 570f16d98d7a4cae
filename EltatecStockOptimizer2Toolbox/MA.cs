/*
 * Averages the series in parameter 2 over the period in parameter 0; parameter 1 picks the method:
 * 0 simple, 1 exponential, 2 linearly weighted, 3 smoothed, anything else null. Each method
 * appends finished averages from result.Size onward and recomputes the last one, so a result
 * passed back in is only extended. BaseMACD subtracts two such averages, and SignalMACD averages
 * the BaseMACD series with method 0.
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("ma")]
    public class MA : Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            Vector values = (Vector)parameters[2];
            int period = (int)parameters[0];

            if (values.Size < period)
                return null;

            // With period 1 the average equals the input, so the input vector itself is returned.
            if (period == 1)
                return values;
            
            if (result == null)
            {
                result = new Vector();
                // The first average covers bars 0 to period - 1.
                result.ArrayShift = period - 1;
            }

            switch ((int)parameters[1])
            {            
                case 0:
                {
                    float temp;
                    // The first window is summed; later ones slide the sum, dropping values[k -
                    // period - 1] and adding values[k - 1]. E.g. period 3, values 1, 2, 3, 4 give
                    // 2, then (2 * 3 - 1 + 4) / 3 = 3.
                    for (int k = result.Size + period; k < values.Size + 1; k++)
                    {
                        if (result.Size == 0)
                        {
                            temp = 0;
                            for (int i = k - period; i < k; i++)
                                temp = temp + values[i];
                            result.Add(temp / period);
                        }
                        else
                            result.Add((result.Current * period - values[k - period - 1] + values[k - 1]) / period);
                    }

                    if ( result.Size == 1 )
                    {
                        temp = 0;
                        for ( int i = values.Size - period; i < values.Size ; i++ )
                            temp = temp + values[i];
                        result.Current = temp / period;
                    }
                    else
                        result.Current = (result[result.Size - 2] * period - values[values.Size - period - 1] + values.Current) / period;
                    
                    return result;
                }
                case 1:
                {
                    // Weight k = 2 / (period + 1); period 3 gives 0.5.
                    float k = 2.0f / (period + 1.0f);

                    for (int i = result.Size + period; i < values.Size + 1; i++)
                    {
                        // The first average runs the update over its window from the oldest value;
                        // e.g. period 3, values 2, 4, 6: 2, then 3, then 4.5.
                        if (i == period)
                        {
                            float val = values[i - period];
                            for (int x = 1; x < period; x++)
                                val = val + k * (values[i - period + x] - val);
                            result.Add(val);
                        }
                        else
                            result.Add(result[result.Size - 1] + k *(values[i - 1] - result[result.Size - 1]));
                    }

                    if ( result.Size == 1 )
                    {
                        float value = values[values.Size - period];
                        for (int i = 1; i < period; i++)
                            value = value + k * (values[values.Size - period + i] - value);

                        result.Current = value;
                    }
                    else
                        result.Current = result[result.Size - 2] + k * (values.Current - result[result.Size - 2]);

                    return result;
                }
                case 2:
                {
                    float temp;
                    // Weights 1 to period sum to period * (period + 1) / 2; period 3 gives 6.
                    float sum = (period + 1.0f) * period / 2;
                    // Averages are appended only when the input has grown; otherwise just the last
                    // one is recomputed. Either way each window weights its oldest value 1 and its
                    // newest period; e.g. period 3, values 1, 2, 3 give (1 + 4 + 9) / 6 ≈ 2.33.
                    if (result.Size + period < values.Size + 1)
                    {
                        for (int i = result.Size + period; i < values.Size + 1; i++)
                        {
                            temp = 0;
                            for (int k = i - period; k < i; k++)
                                temp = temp + values[k] * (k - result.Size + 1);
                            result.Add(temp / sum);
                        }
                    }
                    else
                    {
                        temp = 0;
                        for ( int i = values.Size - period; i < values.Size ; i++ )
                            temp = temp + values[i] * (i - result.Size + 2);
                        result.Current = temp / sum;
                    }
                    return result;
                }
                case 3:
                {
                    float temp;
                    // As with method 2, values are appended only when the input has grown,
                    // starting from a simple average of the first window; otherwise only the last
                    // value is recomputed.
                    if (result.Size + period < values.Size + 1)
                    {
                        for (int k = result.Size + period; k < values.Size + 1; k++)
                        {
                            if (result.Size == 0)
                            {
                                temp = 0;
                                for (int i = k - period; i < k; i++)
                                    temp = temp + values[i];
                                result.Add(temp / period);
                            }
                            else
                            {
                                // Smoothed rule: the previous sum (previous average times period)
                                // minus the previous average plus the newest value, all over period.
                                temp = result.Current * period;
                                result.Add((temp - result.Current + values[k - 1]) / period);
                            }
                        }
                    }
                    else
                    {
                        if ( result.Size == 1 )
                        {
                            temp = 0;
                            for (int i = values.Size - period; i < values.Size; i++)
                                temp = temp + values[i];
                            result.Current = temp / period;
                        }
                        else
                        {
                            // E.g. average before 2, period 3, newest value 5: (6 - 2 + 5) / 3 =
                            // 3.
                            temp = result[result.Size - 2] * period;
                            result.Current = (temp - result[result.Size - 2] + values.Current) / period;
                        }
                    }

                    return result;
                }
                default:
                    return null;
            }
        }
    }

    [Function("basemacd", typeof(int), typeof(int), typeof(int), typeof(Vector))]
    public class BaseMACD : Function
    {
        Function ma = null;
        Function sub = null;
        
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            if ( ma == null || sub == null )
            {
                ma = analyzer["ma"];
                sub = analyzer["sub"];
            }

            // Both averages use the method in parameter 2 over the series in parameter 3, with
            // periods from parameters 0 and 1; the result is the first minus the second.
            Vector v1 = analyzer.Compute(ma, parameters[0], parameters[2], parameters[3]);
            Vector v2 = analyzer.Compute(ma, parameters[1], parameters[2], parameters[3]);

            if (v1 == null || v2 == null)
                return null;

            result = analyzer.Compute(sub, v1, v2);

            if (result == null)
                return null;


            // The difference starts with the later of the two averages, so it takes the larger
            // shift.
            result.ArrayShift = Math.Max(v1.ArrayShift, v2.ArrayShift);
            return result;
        }
    }

    [Function("signalmacd")]
    public class SignalMACD : Function
    {
        Function ma = null;
        Function basemacd = null;
        
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            if ( ma == null || basemacd == null )
            {
                ma = analyzer["ma"];
                basemacd = analyzer["basemacd"];
            }

            // The first four parameters go to basemacd; parameter 4 is the period of the method 0
            // average taken over its output.
            Vector v1 = analyzer.Compute(basemacd, parameters[0], parameters[1], parameters[2], parameters[3]);

            if (v1 == null)
                return null;

            int period = (int)parameters[4];

            result = analyzer.Compute(ma, period, 0, v1);

            if (result == null)
                return null;

            // E.g. periods 12, 26 and 9 with method 0 give 25 + 8 = 33.
            result.ArrayShift = period - 1 + v1.ArrayShift;

            return result;

        }
    }
}
