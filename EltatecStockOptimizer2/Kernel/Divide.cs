/*
 * Element-wise quotient of two end-aligned vectors, extended incrementally; returns null if either
 * vector is empty.
 */
using System;

namespace Eltatec.StockOptimizer2.Kernel {
	[Function("div", typeof(Vector), typeof(Vector))]
	class Divide : Function {
		#region Overrides of Function

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			Vector source1 = parameters[0] as Vector;
			Vector source2 = parameters[1] as Vector;

			int size = Math.Min(source1.Size, source2.Size);
			if (size == 0) return null;
			
			if (result == null)
				result = new Vector();

			for (int i = result.Size; i< size; i++) {
				float s1 = source1[source1.Size - size + i];
				float s2 = source2[source2.Size - size + i];
				// A zero divisor yields 0 instead of an infinity or NaN, both in the loop and for
				// the recomputed last element.
				if (s2 == 0.0f) {
					result.Add(0.0f);
				} else {
					result.Add(s1/s2);
				}
			}

			if (source2.Current == 0) {
				result.Current = 0.0f;
			} else {
				result.Current = source1.Current / source2.Current;
			}

			return result;
		}

		#endregion
	}
}
