/*
 * Per element (high + low) / 2 for a given minute grouping, routed through the analyzer so the
 * high, low and add results are cached and shared.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("median", typeof(int))]
	class Median : Function {
		Function add;
		Function high;
		Function low;

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			// Functions are looked up by name on first use. An empty bar series makes high return
			// null, so add and then this method return null.
			if ((add == null||low == null||high == null)) {
				add = analyzer["add"];
				low = analyzer["low"];
				high = analyzer["high"];
			}

			Vector vector = analyzer.Compute(
				add,
				new object[] {
					analyzer.Compute(high, new object[] {parameters[0]}),
					analyzer.Compute(low, new object[] {parameters[0]})});
					
			if (vector == null)
				return null;
			
			if (result == null)
				result = new Vector();

			int i;
			for (i=result.Size; i<vector.Size; i++) {
				result.Add(vector[i] / 2.0f);
			}
				
			result.Current = vector.Current / 2.0f;
			return result;
		}
	}
}
