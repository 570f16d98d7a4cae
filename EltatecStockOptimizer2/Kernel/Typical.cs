/*
 * Per element (high + low + close) / 3 for a minute grouping, summed through two cached add calls.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("typical")]
	class Typical : Function {
		Function add;
		Function high;
		Function low;
		Function close;

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			if (add == null||low == null||high == null||close == null) {
				add = analyzer["add"];
				low = analyzer["low"];
				high = analyzer["high"];
				close = analyzer["close"];
			}

			// The inner add yields high + low and the outer add adds close. Each intermediate
			// vector is the analyzer's cached instance, so repeated calls with the same minutes
			// also hit the add cache.
			Vector vector = analyzer.Compute(add,
				new object[] {
					analyzer.Compute(add,
						new object[] {
							analyzer.Compute(high, new object[] {parameters[0]}),
							analyzer.Compute(low, new object[] {parameters[0]})}),
					analyzer.Compute(close, new object[] {parameters[0]})});
					
			if (vector == null)
				return null;
			
			if (result == null)
				result = new Vector();

			int i;
			for (i=result.Size; i<vector.Size; i++) {
				result.Add(vector[i] / 3.0f);
			}
				
			result.Current = vector.Current / 3.0f;
			return result;
		}
	}
}
