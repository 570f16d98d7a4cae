/*
 * Per element (high + low + 2 × close) / 4 for a minute grouping, with close added twice through
 * nested cached add calls.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("weighted")]
	class Weighted : Function {
		Function add;
		Function high;
		Function low;
		Function close;

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			if ((add == null||low == null||high == null||close == null)) {
				add = analyzer["add"];
				low = analyzer["low"];
				high = analyzer["high"];
				close = analyzer["close"];
			}

			// The innermost add is high + low, the next adds close, and the outermost adds close
			// again; both close calls share one cached vector.
			Vector vector = analyzer.Compute(
				add,
				new object[] {
					analyzer.Compute(add,
						new object[] {
							analyzer.Compute(add,
								new object[] {
									analyzer.Compute(high, new object[] {parameters[0]}),
									analyzer.Compute(low, new object[] {parameters[0]})}),
							analyzer.Compute(close, new object[] {parameters[0]})}),
					analyzer.Compute(close, new object[] {parameters[0]})});
					
			// Any empty input makes analyzer.Compute return null along the chain, so this returns
			// null.
			if (vector == null)
				return null;
			
			if (result == null)
				result = new Vector();

			int i;
			for (i=result.Size; i<vector.Size; i++) {
				result.Add(vector[i] / 4.0f);
			}
				
			result.Current = vector.Current / 4.0f;
			return result;
		}
	}
}
