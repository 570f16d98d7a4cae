/*
 * Element-wise sum of two vectors aligned on their ends, extended incrementally; returns null if
 * either vector is empty.
 */
using System;

namespace Eltatec.StockOptimizer2.Kernel {
	[Function("add", typeof(Vector), typeof(Vector))]
	class Add : Function {
		#region Overrides of Function

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			Vector source1 = (Vector)parameters[0];
			Vector source2 = (Vector)parameters[1];

			int size = Math.Min(source1.Size, source2.Size);
			if (size == 0) return null;
			
			if (result == null)
				result = new Vector();

			for (int i = result.Size; i < size; i++) {
				// Example: sizes 5 and 3 give size 3, so i = 0 pairs source1[2] with source2[0].
				result.Add(
					source1[source1.Size - size + i] +
					source2[source2.Size - size + i]);
			}

			result.Current = source1.Current + source2.Current;

			return result;
		}

		#endregion
	}
}
