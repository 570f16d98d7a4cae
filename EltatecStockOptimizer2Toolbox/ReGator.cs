namespace Eltatec.StockOptimizer2.Toolbox {
	/// <summary>
	/// Parameters by index: 0 and 4 are the two averages' lengths, 1 and 5 their bar shifts, 2 and
	/// 3 pass through to "ma".
	/// </summary>
	[Function("regator", typeof(Vector), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int))]
	public class ReGator:Function {
		Function ma=null;

		public override Vector Compute(Analyzer analyzer, object[] parameters, Vector result) {
			if(ma==null) {
				ma=analyzer["ma"];
			}

			int skip=(int)parameters[5];
			int t2=(int)parameters[1];
			int t2ma=(int)parameters[4];
			int t1=(int)parameters[0];

			// Each average needs at least shift+1 bars, or null is returned.
			Vector t2Vector=analyzer.Compute(ma, parameters[4], parameters[2], parameters[3]);
			if(t2Vector==null || t2Vector.Size<skip+1) {
				return null;
			}

			Vector t1Vector=analyzer.Compute(ma, parameters[0], parameters[2], parameters[3]);
			if(t1Vector==null || t1Vector.Size<t2+1) {
				return null;
			}

			// Output length is the shorter shifted series; e.g. sizes 50 and 48 with shifts 3 and
			// 2 give 46.
			var reGatorSize=System.Math.Min(t2Vector.Size-skip, t1Vector.Size-t2);

			if(result==null) {
				result=new Vector(System.Math.Min(t2Vector.Capacity, t1Vector.Capacity));
				result.ArrayShift=System.Math.Max(t2ma+skip, t1+t2)-1;
			}

			// Appends only bars missing from a reused result.
			for(var i=result.Size; i<reGatorSize; i++) {
				result.Add(System.Math.Abs(t2Vector[t2Vector.Size-reGatorSize-skip+i]-t1Vector[t1Vector.Size-reGatorSize-t2+i]));
			}

			result.Current=System.Math.Abs(t2Vector[t2Vector.Size-skip-1]-t1Vector[t1Vector.Size-t2-1]);

			return result;
		}
	}
}
