/*
 * Gives the close price per bar, or per group of bars when the int argument (minutes) exceeds one.
 * A group starts when a bar's time divided by minutes*60 passes that of the group's first bar.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("close", typeof(int))]
	class Close : Function {
		BarVector vector;

		public Close(BarVector vector) {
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
				for (i1 = result.Size; i1< vector.Size; i1++) {
					result.Add(vector[i1].close);
				}
				result.Current = vector.Current.close;


			} else {
				DataVector dv = (DataVector) result;
				while (dv.Bar < vector.Size) {
					if (vector[dv.Bar].time / scale - dv.Time / scale > 0) {
						result.Add(vector[dv.Bar].close);
						dv.Time = vector[dv.Bar].time;
					}
					else {
						result.Current = vector[dv.Bar].close;
					}
						
					dv.Bar++;
				}
				// The last bar may have changed through ticks after the cursor passed it, so its
				// close is applied again.
				result.Current = vector.Current.close;
			}
			return result;
		}				

		#endregion
	}
}
