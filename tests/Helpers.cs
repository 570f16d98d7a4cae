using Eltatec.StockOptimizer2;

namespace Eltatec.StockOptimizer2.Tests {
	static class Helpers {
		/// <summary>
		/// One bar a close, 60 time units apart from 60 on; low and high 1 below and above.
		/// </summary>
		public static Bar[] Bars(params float[] closes) {
			Bar[] bars = new Bar[closes.Length];
			for (int i = 0; i < closes.Length; i++)
				bars[i] = new Bar(closes[i], closes[i] - 1, closes[i] + 1, closes[i], 60 * (i + 1), 10 * (i + 1));
			return bars;
		}

		public static Analyzer Analyzer(params float[] closes) {
			Analyzer analyzer = new Analyzer();
			analyzer.Register(new Toolbox.MA());
			analyzer.Add(Bars(closes));
			return analyzer;
		}
	}
}
