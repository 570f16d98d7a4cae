/*
 * Element-wise difference of two vectors aligned on their ends, extended incrementally; returns
 * null if either vector is empty.
 */
using System;

namespace Eltatec.StockOptimizer2.Kernel {
	[Function("sub", typeof(Vector), typeof(Vector))]
	class Subtract : Function {
		#region Overrides of Function

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			Vector source1 = parameters[0] as Vector;
			Vector source2 = parameters[1] as Vector;

			int size = Math.Min(source1.Size, source2.Size);
			if (size == 0) return null;
			
			if (result == null)
				result = new Vector();

			for (int i = result.Size; i< size; i++) {
				// Subtracts source2 from source1, pairing their last size elements.
				result.Add(
					source1[source1.Size - size + i] -
					source2[source2.Size - size + i]);
			}

			result.Current = source1.Current - source2.Current;

			return result;
		}

		#endregion
	}
}
