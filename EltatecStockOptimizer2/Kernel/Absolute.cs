/*
 * Takes the element-wise absolute value of one vector, extending from where the previous result
 * stopped. The last element is recomputed on every call because the source's latest value may have
 * changed.
 */
using System;

namespace Eltatec.StockOptimizer2.Kernel {
	[Function("abs", typeof(Vector))]
	class Absolute : Function {
		#region Overrides of Function

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			Vector source = parameters[0] as Vector;

			if (source.Size == 0)
				return null;
				
			if (result == null)
				result = new Vector();

			for (int i = result.Size; i<source.Size; i++) {
				result.Add(Math.Abs(source[i]));
			}

			result.Current = Math.Abs(source.Current);

			return result;
		}

		#endregion
	}
}
