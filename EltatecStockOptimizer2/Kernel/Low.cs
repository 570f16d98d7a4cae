/*
 * Lowest low per bar, or per group of bars when minutes exceeds one, with groups formed by time
 * divided by minutes*60.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("low", typeof(int))]
	class Low : Function {
		BarVector vector;

		public Low(BarVector vector) {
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
					result.Add(vector[i1].low);
				}
				result.Current = vector.Current.low;
			} else {
				DataVector dv = (DataVector) result;
				while (dv.Bar < vector.Size) {
					if (vector[dv.Bar].time / scale - dv.Time / scale > 0) {
						result.Add(vector[dv.Bar].low);
						dv.Time = vector[dv.Bar].time;
					}
					else
					if (vector[dv.Bar].low < result.Current) {
						result.Current = vector[dv.Bar].low;
					}
					dv.Bar++;
				}

				// The last bar's low can fall through ticks after the cursor has moved past it, so
				// it is checked again.
				if (vector.Current.low < result.Current) {
					result.Current = vector.Current.low;
				}
			}
			return result;
		}

		#endregion
	}
}
