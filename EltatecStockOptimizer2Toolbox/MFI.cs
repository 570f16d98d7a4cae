/*
 * Computes an index from a price series (parameter 1) and a volume series (parameter 2) over p
 * bars (parameter 0), aligned at their ends. Price times volume goes to the positive flow on bars
 * where price rose from the bar before and to the negative flow where it fell; the value is 100 -
 * 100 / (1 + positive / negative).
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("mfi")]
    public class MFI:Function
    {
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            int p = (int)parameters[0];
            Vector H = parameters[1] as Vector;
            Vector V = parameters[2] as Vector;
            int size = Math.Min(H.Size, V.Size);

            // Each of the p bars is compared with the one before it, so p + 1 bars are needed.
            if (size < p + 1)
                return null;

            if (result == null)
            {
                result = new Vector();
                result.ArrayShift = p;
            }

            float PositiveMoneyFlow;
            float NegativeMoneyFlow;

            // i is one past the window's end, so windows start at bar 1 and k - 1 stays in range;
            // e.g. p 2 and size 4 give windows of bars 1 to 2 and 2 to 3.
            for (int i = result.Size + p + 1; i < size + 1; i++)
            {
                PositiveMoneyFlow = 0;
                NegativeMoneyFlow = 0;

                for (int k = i - p; k < i; k++)
                {
                    if (H[H.Size - size + k] > H[H.Size - size + k - 1])
                        PositiveMoneyFlow = PositiveMoneyFlow + H[H.Size - size + k] * V[V.Size - size + k];
                    else if (H[H.Size - size + k] < H[H.Size - size + k - 1])
                        NegativeMoneyFlow = NegativeMoneyFlow + H[H.Size - size + k] * V[V.Size - size + k];
                }

                // No negative flow gives 100, including a window with no flow at all; no positive
                // flow gives 0.
                if (NegativeMoneyFlow == 0)
                    result.Add(100);
                else if (PositiveMoneyFlow == 0)
                    result.Add(0);
                else
                    result.Add(100 - (100 / ( 1 + PositiveMoneyFlow / NegativeMoneyFlow )));
            }

            PositiveMoneyFlow = 0;
            NegativeMoneyFlow = 0;

            // The last value is recomputed over the last p bars.
            for (int i = size - p; i < size; i++)
            {
                if (H[H.Size - size + i] > H[H.Size - size + i - 1])
                    PositiveMoneyFlow = PositiveMoneyFlow + H[H.Size - size + i] * V[V.Size - size + i];
                else if (H[H.Size - size + i] < H[H.Size - size + i - 1])
                    NegativeMoneyFlow = NegativeMoneyFlow + H[H.Size - size + i] * V[V.Size - size + i];
            }

            if (NegativeMoneyFlow == 0)
                result.Current = 100;
            else if (PositiveMoneyFlow == 0)
                result.Current = 0;
            else
                result.Current = 100 - (100 / (1 + PositiveMoneyFlow / NegativeMoneyFlow));

            return result;
        }
    }
}
