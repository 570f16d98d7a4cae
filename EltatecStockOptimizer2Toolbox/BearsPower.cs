/*
 * Subtracts from the series in parameter 0 a moving average built by the analyzer's ma function
 * from the period, method and values in parameters 1 to 3.
 */
namespace Eltatec.StockOptimizer2.Toolbox
{
    [Function("bearspower", typeof(Vector), typeof(int), typeof(int), typeof(Vector))]
    public class BearsPower : Function
    {
        private Function sub = null;
        private Function _ma = null;

        public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result)
        {
            if (sub == null || _ma == null)
            {
                sub = analyzer["sub"];
                _ma = analyzer["ma"];
            }

            Vector ma = analyzer.Compute(_ma, parameters[1],parameters[2], parameters[3]);

            result = analyzer.Compute(sub, parameters[0], ma);

            if (result == null)
                return null;


            // The difference starts where the average does, so it takes the average's ArrayShift.
            result.ArrayShift = ma.ArrayShift;
            return result;
        }
    }
}
