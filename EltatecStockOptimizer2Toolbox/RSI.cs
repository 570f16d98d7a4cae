/*
 * Computes an index of average gains a against average losses b over period changes (parameter 0,
 * series in parameter 1): 100 - 100 / (1 + a / b), or 100 when b is 0. The first value uses plain
 * averages; later ones smooth as (previous average * (period - 1) + new change) / period. The
 * running averages live in the RsiVector result between calls, with the pair from before the
 * newest bar kept for rebuilding the last value.
 */
namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("rsi")]
    public class RSI: Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            int period = (int)parameters[0];
            Vector values = parameters[1] as Vector;

            // period changes need period + 1 values.
            if (values.Size < period + 1)
                return null;

            if (result == null)
            {
                result = new RsiVector(0);
                result.ArrayShift = period;
            }

            // r is result itself, seen as RsiVector to reach its averages.
            RsiVector r = result as RsiVector;

            // Entry n belongs to bar n + period; e.g. period 14 and 20 values on an empty result
            // give entries for bars 14 to 19.
            for (int i = result.Size + period; i < values.Size; i++)
            {
                float a = 0;
                float b = 0;

                // An unchanged bar goes to b with a change of 0. E.g. period 2, values 10, 12, 11:
                // averages 1 and 0.5, value 100 - 100 / 3 ≈ 66.7.
                if (i == period)
                {
                    for (int k = i - period + 1; k < i + 1; k++)
                    {
                        if (values[k] > values[k - 1])
                            a = a + values[k] - values[k - 1];
                        else
                            b = b + values[k - 1] - values[k];
                    }
                    a = a / period;
                    b = b / period;

                    if (b == 0)
                        result.Add(100);
                    else
                        result.Add(100 - 100 / (1 + a / b));

                    r.UpAverage = a;
                    r.DownAverage = b;
                }
                else
                {
                    // When this is the newest bar, the Current branch below rebuilds it from these
                    // saved averages.
                    r.PreviousUpAverage = r.UpAverage;
                    r.PreviousDownAverage = r.DownAverage;

                    // E.g. period 2, averages 1 and 0.5, change +3: a = (1 + 3) / 2 = 2, b = 0.5 /
                    // 2 = 0.25, value 100 - 100 / 9 ≈ 88.9.
                    a = r.UpAverage * (period - 1);
                    b = r.DownAverage * (period - 1);

                    if (values[i] > values[i - 1])
                        a = a + values[i] - values[i - 1];
                    else
                        b = b + values[i - 1] - values[i];

                    a = a / period;
                    b = b / period;

                    if (b == 0)
                        result.Add(100);
                    else
                        result.Add(100 - 100 / (1 + a / b));
                    r.UpAverage = a;
                    r.DownAverage = b;
                }
            }

            // With one entry, the last value is again the plain average of the last period
            // changes.
            if (result.Size == 1)
            {
                float a = 0;
                float b = 0;

                for (int k = values.Size - period; k < values.Size; k++)
                {
                    if (values[k] > values[k - 1])
                        a = a + values[k] - values[k - 1];
                    else
                        b = b + values[k - 1] - values[k];
                }
                a = a / period;
                b = b / period;

                if (b == 0)
                    result.Current = 100;
                else
                    result.Current = 100 - 100 / (1 + a / b);
                r.UpAverage = a;
                r.DownAverage = b;
            }
            else
            {
                float a = 0;
                float b = 0;

                // Rebuild from the previous averages rather than the latest ones so the forming bar is
                // not counted twice.
                a = r.PreviousUpAverage * (period - 1);
                b = r.PreviousDownAverage * (period - 1);

                if (values.Current > values[values.Size - 2])
                    a = a + values.Current - values[values.Size - 2];
                else
                    b = b + values[values.Size - 2] - values.Current;

                a = a / period;
                b = b / period;

                if (b == 0)
                    result.Current = 100;
                else
                    result.Current = 100 - 100 / (1 + a / b);
                // UpAverage/DownAverage now hold values for the forming bar; the next finished bar is
                // computed from them.
                r.UpAverage = a;
                r.DownAverage = b;
            }

            return result;
 
        }

        /// <summary>
        /// Holds the latest and previous up and down averages beside the values, so RSI can
        /// continue from them on the next call with this result.
        /// </summary>
        class RsiVector : Vector
        {
            float upAverage;
            float downAverage;
            float previousUpAverage;
            float previousDownAverage;

            public RsiVector(int capacity) : base(capacity) { }

            public float UpAverage
            {
                get { return upAverage; }
                set { upAverage = value; }
            }
            public float DownAverage
            {
                get { return downAverage; }
                set { downAverage = value; }
            }
            public float PreviousUpAverage
            {
                get { return previousUpAverage; }
                set { previousUpAverage = value; }
            }
            public float PreviousDownAverage
            {
                get { return previousDownAverage; }
                set { previousDownAverage = value; }
            }
        }
    }
}
