/*
 * Volume per bar, or summed per group of bars when minutes exceeds one.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	[Function("volume", typeof(int))]
	class Volume : Function {
		BarVector vector;

		public Volume(BarVector vector) {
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
					result.Add(vector[i1].volume);
				}
				result.Current = vector.Current.volume;

			} else {
				DataVector dv = (DataVector) result;
				while (dv.Bar < vector.Size) {
					if (vector[dv.Bar].time / scale - dv.Time / scale > 0) {
						// A new bucket starts with its first bar's volume; the running sum takes
						// that bar in through the previous-bar term on the next step.
						dv.Volume = 0;
						result.Add(vector[dv.Bar].volume);
						dv.Time = vector[dv.Bar].time;
					}  else {
						// Volume holds the group's sum without the latest bar seen. Example: bars
						// of 10, 20 and 5 in one group give an element of 10, then Volume 10 and
						// element 30, then Volume 30 and element 35.
						dv.Volume += vector[dv.Bar-1].volume;
						result.Current = dv.Volume + vector[dv.Bar].volume;
					}
					dv.Bar++;
				}

				// Adding the last bar's current volume picks up ticks merged into it. With 30
				// before it and the last bar grown to 12, the element becomes 42.
				result.Current = dv.Volume + vector.Current.volume;
			}
			return result;
		}
		#endregion
	}
}
