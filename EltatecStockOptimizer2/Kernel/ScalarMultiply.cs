/*
 * Multiplies a vector by a float, extending incrementally and recomputing the last element;
 * returns null when the source is empty.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("smul", typeof(Vector), typeof(float))]
	class ScalarMultiply : Function {
		#region Overrides of Function

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			Vector source = parameters[0] as Vector;
			// Unboxing needs a boxed float exactly; a boxed int or double throws
			// InvalidCastException.
			float scalar = (float)parameters[1];

			if (source.Size == 0)
				return null;
				
			if (result == null)
				result = new Vector();

			for (int i = result.Size; i < source.Size; i++) {
				result.Add(source[i] * scalar);
			}

			result.Current = source.Current * scalar;

			return result;
		}

		#endregion
	}
}
