/*
 * Combines four series through the analyzer's sub, div and mul functions into a per-bar value ((p2
 * - p0) - (p1 - p2)) / (p1 - p0) * p3, with pN meaning parameters[N], and returns its running
 * total. The helpers are looked up by name on the first call and kept in fields.
 */
using System;

namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("ad", typeof(Vector), typeof(Vector), typeof(Vector), typeof(Vector))]
    public class AD:Function
    {
        private Function sub = null;
        private Function mul = null;
        private Function div = null;
        
        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            if (sub == null || mul == null || div == null)
            {
                sub = analyzer["sub"];
                mul = analyzer["mul"];
                div = analyzer["div"];
            }

            Vector A = analyzer.Compute(sub, parameters[1], parameters[0]);
            Vector B = analyzer.Compute(sub, parameters[2], parameters[0]);
            Vector C = analyzer.Compute(sub, parameters[1], parameters[2]);

            Vector D = analyzer.Compute(sub, B, C);
            Vector E = analyzer.Compute(div, D, A);
            Vector F = analyzer.Compute(mul, E, parameters[3]);

            if (F == null)
                return null;

            if (result == null)
                result = new Vector(F.Capacity);

            // Starts at result.Size so earlier totals stay; NaN, as 0 / 0 gives when p1 equals p0,
            // counts as 0.
            for (int i = result.Size; i < F.Size; i++)
            {
                if (F[i].Equals(float.NaN))
                    F[i] = 0;

                if (i == 0)
                    result.Add(F[i]);
                else
                    result.Add(result.Current + F[i]);
            }

            if (F.Current.Equals(float.NaN))
                F.Current = 0;

            // The last total is rebuilt as the total before it plus F.Current, so repeated calls
            // for the same bar do not add it twice.
            if (result.Size == 1)
                result.Current = F.Current;
            else
                result.Current = result[result.Size - 2] + F.Current;

            return result;
 
        }
    }
}
