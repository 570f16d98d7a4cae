/*
 * Base for analyzer functions. Compute receives its previous result, which is null at first, and
 * extends it, or returns null when there is no data.
 */
using System.Collections;

namespace Eltatec.StockOptimizer2 {
	public abstract class Function {
		private IDictionary cache = null;

		public abstract Vector Compute(Analyzer analyzer, object[] parameters, Vector result);

		internal IDictionary Cache {
			get { return cache; }
			set { cache = value; }
		}
		protected Function() {}
	}
}
