namespace Eltatec.StockOptimizer2.Toolbox
{
    /// <summary>
    /// Parameters: period, price vector.
    /// </summary>
    [Function("rsi")]
    public class RSI: Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            int period = (int)parameters[0];
            Vector values = parameters[1] as Vector;

            if (values.Size < period + 1)
                return null;

            if (result == null)
            {
                // RsiVector carries the averages of up and down moves between calls.
                result = new RsiVector(0);
                result.ArrayShift = period;
            }

            RsiVector r = result as RsiVector;

            for (int i = result.Size + period; i < values.Size; i++)
            {
                float a = 0;
                float b = 0;

                // The first value is a plain mean of the moves; later values use Wilder smoothing,
                // (prev * (period - 1) + move) / period.
                if (i == period)
                {
                    for (int k = i - period + 1; k < i + 1; k++)
                    {
                        if (values[k] > values[k - 1])
                            a = a + (float)values[k] - (float)values[k - 1];
                        else
                            b = b + (float)values[k - 1] - (float)values[k];
                    }
                    a = a / period;
                    b = b / period;

                    // No down moves gives 100 and avoids dividing by zero.
                    if (b == 0)
                        result.Add(100);
                    else
                        result.Add(100 - 100 / (1 + a / b));

                    r.V1 = a;
                    r.V2 = b;
                }
                else
                {
                    // Saving the averages before they advance lets the live value be rebuilt from
                    // the last finished bar on every call.
                    r.PV1 = r.V1;
                    r.PV2 = r.V2;

                    a = r.V1 * (period - 1);
                    b = r.V2 * (period - 1);

                    if (values[i] > values[i - 1])
                        a = a + (float)values[i] - (float)values[i - 1];
                    else
                        b = b + (float)values[i - 1] - (float)values[i];

                    a = a / period;
                    b = b / period;

                    if (b == 0)
                        result.Add(100);
                    else
                        result.Add(100 - 100 / (1 + a / b));
                    r.V1 = a;
                    r.V2 = b;
                }
            }

            if (result.Size == 1)
            {
                float a = 0;
                float b = 0;

                for (int k = values.Size - period; k < values.Size; k++)
                {
                    if (values[k] > values[k - 1])
                        a = a + (float)values[k] - (float)values[k - 1];
                    else
                        b = b + (float)values[k - 1] - (float)values[k];
                }
                a = a / period;
                b = b / period;

                if (b == 0)
                    result.Current = 100;
                else
                    result.Current = 100 - 100 / (1 + a / b);
                r.V1 = a;
                r.V2 = b;
            }
            else
            {
                float a = 0;
                float b = 0;

                // Rebuild from PV1/PV2 rather than V1/V2 so the forming bar is not counted twice.
                a = r.PV1 * (period - 1);
                b = r.PV2 * (period - 1);

                if (values.Current > values[values.Size - 2])
                    a = a + (float)values.Current - (float)values[values.Size - 2];
                else
                    b = b + (float)values[values.Size - 2] - (float)values.Current;

                a = a / period;
                b = b / period;

                if (b == 0)
                    result.Current = 100;
                else
                    result.Current = 100 - 100 / (1 + a / b);
                // V1/V2 now hold values for the forming bar; the next finished bar is computed
                // from them.
                r.V1 = a;
                r.V2 = b;
            }

            return result;
 
        }

        /// <summary>
        /// Keeps the up and down averages for the latest value and for the bar before it.
        /// </summary>
        class RsiVector : Vector
        {
            float v1;   // Up average
            float v2;   // Down average
            float pv1;
            float pv2;

            public RsiVector(int capacity) : base(capacity) { }

            public float V1
            {
                get { return v1; }
                set { v1 = value; }
            }
            public float V2
            {
                get { return v2; }
                set { v2 = value; }
            }
            public float PV1
            {
                get { return pv1; }
                set { pv1 = value; }
            }
            public float PV2
            {
                get { return pv2; }
                set { pv2 = value; }
            }
        }
    }
}
