/*
 * Builds test fixtures: bars made from close prices, an Analyzer with every function registered
 * and those bars added, a check of a Vector against expected numbers, and a generator for expected
 * arrays. Analyzer(closes) passes through Bars and then Analyzer(Bar[]), so registration always
 * comes before Add.
 */
using System;
using Eltatec.StockOptimizer2;
using Eltatec.StockOptimizer2.Core;
using Eltatec.StockOptimizer2.Toolbox;
using Xunit;

namespace Eltatec.StockOptimizer2.Tests {
	static class Helpers {
		/// <summary>
		/// One bar a close, 60 time units apart from 60 on; open is the close, low and high 1 below
		/// and above.
		/// </summary>
		public static Bar[] Bars(params float[] closes) {
			Bar[] bars = new Bar[closes.Length];
			for (int i = 0; i < closes.Length; i++)
				bars[i] = new Bar(closes[i], closes[i] - 1, closes[i] + 1, closes[i], 60 * (i + 1), 10 * (i + 1));
			return bars;
		}

		/// <summary>
		/// Every toolbox and extension function, registered as the library's caller does.
		/// </summary>
		public static Function[] Functions() {
			return new Function[] {
				new MA(), new BaseMACD(), new SignalMACD(), new RSI(), new TR(), new ATR(), new AD(), new BearsPower(),
				new BullsPower(), new CCI(), new RawFI(), new FI(), new MFI(), new Momentum(), new PSDI(), new MSDI(), new ReGator(),
				new SwitchFunction(), new PrimaryFunction(), new Number(), new RoundFunction()
			};
		}

		public static Analyzer Analyzer(params float[] closes) {
			return Analyzer(Bars(closes));
		}

		public static Analyzer Analyzer(Bar[] bars) {
			Analyzer analyzer = new Analyzer();
			// Each call makes fresh function instances, so analyzers never share them.
			foreach (Function f in Functions())
				analyzer.Register(f);
			analyzer.Add(bars);
			return analyzer;
		}

		public static void Series(float[] expected, Vector actual) {
			Assert.NotNull(actual);
			// Checking Size first keeps the element loop inside the Vector's range.
			Assert.Equal(expected.Length, actual.Size);
			for (int i = 0; i < expected.Length; i++)
				Assert.True(Math.Abs(expected[i] - actual[i]) < 1e-3, "element " + i + ": expected " + expected[i] + ", got " + actual[i]);
		}

		/// <summary>
		/// Map(3, i =&gt; i * 2) gives {0, 2, 4}.
		/// </summary>
		public static float[] Map(int count, Func<int, float> f) {
			float[] values = new float[count];
			for (int i = 0; i < count; i++)
				values[i] = f(i);
			return values;
		}
	}
}
