namespace Eltatec.StockOptimizer2.Toolbox {
	[Function("regator", typeof(Vector), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int))]
	public class ReGator:Function {
		/// <summary>
		/// Resolved from the analyzer on the first Compute and reused on later calls.
		/// </summary>
		Function ma=null;

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			if(ma==null) {
				ma=analyzer["ma"];
			}

			int t2Shift=(int)parameters[5];
			int t1Shift=(int)parameters[1];
			int t2Period=(int)parameters[4];
			int t1Period=(int)parameters[0];

			// Parameters 2 and 3 are passed to both moving averages; only the period differs.
			Vector t2Vector=analyzer.Compute(ma, parameters[4], parameters[2], parameters[3]);
			// Needs at least shift+1 values so that index Size-shift-1 exists.
			if(t2Vector==null || t2Vector.Size<t2Shift+1) {
				return null;
			}

			Vector t1Vector=analyzer.Compute(ma, parameters[0], parameters[2], parameters[3]);
			if(t1Vector==null || t1Vector.Size<t1Shift+1) {
				return null;
			}

			// Example: a t2 size of 10 with shift 2 gives 8, and a t1 size of 9 with shift 0 gives
			// 9, so the size is 8.
			var reGatorSize=System.Math.Min(t2Vector.Size-t2Shift, t1Vector.Size-t1Shift);

			if(result==null) {
				result=new Vector(System.Math.Min(t2Vector.Capacity, t1Vector.Capacity));
				result.ArrayShift=System.Math.Max(t2Period+t2Shift, t1Period+t1Shift)-1;
			}

			// Starting at result.Size means a reused result only gets the new points, aligned at
			// both series' shifted ends.
			for(var i=result.Size; i<reGatorSize; i++) {
				result.Add(System.Math.Abs(t2Vector[t2Vector.Size-reGatorSize-t2Shift+i]-t1Vector[t1Vector.Size-reGatorSize-t1Shift+i]));
			}

			result.Current=System.Math.Abs(t2Vector[t2Vector.Size-t2Shift-1]-t1Vector[t1Vector.Size-t1Shift-1]);

			return result;
		}
	}
}
