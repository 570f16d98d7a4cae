/*
 * Opening price per bar, or per group of bars when minutes exceeds one, with groups formed by time
 * divided by minutes*60.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("open", typeof(int))]
	class Open : Function {
		BarVector vector;

		public Open(BarVector vector) {
			this.vector = vector;
		}

		#region Overrides of Function

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			if (vector.Size == 0)
				return null;
			
			int scale = (int) parameters[0] * 60;

			if (result == null) {
				result = new DataVector(vector.Capacity);
				((DataVector)result).Bar = 0;
				((DataVector)result).Time = -scale;
			}

			if (scale == 60) {
				int i1;
				for (i1 = result.Size; i1 < vector.Size; i1++) {
					result.Add(vector[i1].open);
				}
				result.Current = vector.Current.open;

			} else {
				DataVector dv = (DataVector) result;
				while (dv.Bar < vector.Size) {
					// Only the first bar of a group adds an element; later bars in that group
					// change nothing, since a group's open is its first bar's open.
					if (vector[dv.Bar].time / scale - dv.Time / scale > 0) {
						result.Add(vector[dv.Bar].open);
						dv.Time = vector[dv.Bar].time;
					}
					dv.Bar++;
				}
			}
			return result;
		}

		#endregion
	}
}
