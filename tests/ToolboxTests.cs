/*
 * Checks the analyzer's indicators against reference values computed in the test itself, mostly on
 * an eight-value series. Compute takes an indicator name and its arguments, which can include
 * earlier results as sources. Each result's ArrayShift gives the input bar on which its first
 * value falls. Average rebuilds the four moving-average methods so that later checks can reuse
 * them for macd, atr, fi and the power indicators.
 */
using System;
using System.Linq;
using Xunit;
using static Eltatec.StockOptimizer2.Tests.Helpers;

namespace Eltatec.StockOptimizer2.Tests {
	public class ToolboxTests {
		static readonly float[] x = {10, 12, 11, 14, 13, 15, 18, 16};

		static float Mean(float[] v, int from, int count) {
			return v.Skip(from).Take(count).Sum() / count;
		}

		/// <summary>
		/// The four averages as their documented rules define them, output j ending at input j + p - 1.
		/// </summary>
		static float[] Average(int method, float[] v, int p) {
			// A period p leaves v.Length - p + 1 outputs: 8 inputs at period 3 give 6.
			float[] r = new float[v.Length - p + 1];
			// Smoothing factor for method 1; period 3 gives 0.5.
			float k = 2f / (p + 1);
			for (int j = 0; j < r.Length; j++) {
				// Method 0, and the seed of method 3, are plain means. Method 2 weights the window
				// 1 to p over p(p + 1)/2, so 10, 12, 11 give 67 / 6. Method 3 continues as
				// (previous × (p - 1) + new) / p, so from 11 the next input 14 gives (22 + 14) / 3
				// = 12.
				if (method == 0 || (method == 3 && j == 0))
					r[j] = Mean(v, j, p);
				else if (method == 1) {
					// The first exponential value starts from v[0] and walks the rest of the first
					// window, so 10, 12, 11 give 11 and then 11. Each later value takes one step,
					// so 14 gives 12.5.
					float e = j == 0 ? v[0] : r[j - 1];
					for (int i = j == 0 ? 1 : p - 1 + j; i <= p - 1 + j; i++)
						e += k * (v[i] - e);
					r[j] = e;
				} else if (method == 2)
					r[j] = Enumerable.Range(0, p).Sum(i => v[j + i] * (i + 1)) / (p * (p + 1) / 2f);
				else
					r[j] = (r[j - 1] * (p - 1) + v[j + p - 1]) / p;
			}
			return r;
		}

		[Fact]
		public void MovingAveragesForEachMethodFollowTheFormingBar() {
			Analyzer analyzer = Analyzer(x);
			Vector source = analyzer.Compute("close", 1);
			Vector[] averages = Enumerable.Range(0, 4).Select(m => analyzer.Compute("ma", 3, m, source)).ToArray();
			for (int m = 0; m < 4; m++)
				Series(Average(m, x, 3), averages[m]);
			// Period 3 puts the first average on input 2, the end of its first window.
			Assert.Equal(2, averages[0].ArrayShift);

			// The expected series treat this add as changing the last value from 16 to 20 rather
			// than appending a ninth.
			analyzer.Add(480, 20f, 1);
			float[] ticked = x.Take(7).Concat(new float[] {20}).ToArray();
			for (int m = 0; m < 4; m++) {
				Assert.Same(averages[m], analyzer.Compute("ma", 3, m, analyzer.Compute("close", 1)));
				Series(Average(m, ticked, 3), averages[m]);
			}

			// Period 1 returns the source itself; a period above the 8 values, or method 4, gives
			// null.
			Assert.Same(source, analyzer.Compute("ma", 1, 0, source));
			Assert.Null(analyzer.Compute("ma", 9, 0, source));
			Assert.Null(analyzer.Compute("ma", 3, 4, source));
		}

		[Fact]
		public void MacdLinesAndTheirShifts() {
			Analyzer analyzer = Analyzer(x);
			Vector source = analyzer.Compute("close", 1);
			float[] fast = Average(0, x, 2), slow = Average(0, x, 3);
			// fast has one more value than slow, so fast[i + 1] and slow[i] end on the same input.
			float[] macd = Map(slow.Length, i => fast[i + 1] - slow[i]);
			Vector line = analyzer.Compute("basemacd", 2, 3, 0, source);
			Series(macd, line);
			Assert.Equal(2, line.ArrayShift);

			Vector signal = analyzer.Compute("signalmacd", 2, 3, 0, source, 2);
			Series(Average(0, macd, 2), signal);
			// The signal's first value needs two line values, one input past the line's shift of
			// 2.
			Assert.Equal(3, signal.ArrayShift);
		}

		[Fact]
		public void OscillatorsOnAShortSeriesAndAFlatOne() {
			Analyzer analyzer = Analyzer(x);
			Vector source = analyzer.Compute("close", 1);

			// rsi: a plain mean of the first 3 moves, then Wilder smoothing.
			float up = 0, down = 0;
			float[] rsi = new float[x.Length - 3];
			for (int i = 1; i < x.Length; i++) {
				float u = Math.Max(x[i] - x[i - 1], 0), d = Math.Max(x[i - 1] - x[i], 0);
				// Moves 2, -1, 3 seed up at 5/3 and down at 1/3, so the first rsi is 100 - 100 / 6
				// ≈ 83.3. Each later move enters as (previous × 2 + move) / 3.
				up = i <= 3 ? up + u / 3 : (up * 2 + u) / 3;
				down = i <= 3 ? down + d / 3 : (down * 2 + d) / 3;
				if (i >= 3)
					rsi[i - 3] = 100 - 100 / (1 + up / down);
			}
			Vector r = analyzer.Compute("rsi", 3, source);
			Series(rsi, r);
			Assert.Equal(3, r.ArrayShift);

			Series(Map(x.Length - 2, j => {
				float m = Mean(x, j, 3);
				float md = x.Skip(j).Take(3).Sum(v => Math.Abs(v - m)) / 3;
				// This is the distance of the last value from the window mean, divided by 0.015
				// times the mean absolute deviation.
				return (x[j + 2] - m) / (0.015f * md);
			}), analyzer.Compute("cci", 3, source));
			// The ratio of a value to the one two inputs back, in percent: the first is 11 / 10 ×
			// 100 = 110.
			Series(Map(x.Length - 2, i => x[i + 2] / x[i] * 100), analyzer.Compute("momentum", source, 2));

			float[] volume = Map(x.Length, i => 10 * (i + 1));
			Series(Map(x.Length - 2, j => {
				float pos = 0, neg = 0;
				for (int k = j + 1; k <= j + 2; k++) {
					if (x[k] > x[k - 1]) pos += x[k] * volume[k];
					if (x[k] < x[k - 1]) neg += x[k] * volume[k];
				}
				// No falling move gives 100 even when there are no rises either.
				return neg == 0 ? 100 : pos == 0 ? 0 : 100 - 100 / (1 + pos / neg);
			}), analyzer.Compute("mfi", 2, source, analyzer.Compute("volume", 1)));

			Analyzer flat = Analyzer(5, 5, 5, 5, 5);
			Vector level = flat.Compute("close", 1);
			// The flat series gives 100 for rsi and mfi and 0 for cci, cases where each reference
			// formula above would divide by zero.
			Series(new float[] {100, 100}, flat.Compute("rsi", 3, level));
			Series(new float[] {100, 100, 100}, flat.Compute("mfi", 2, level, flat.Compute("volume", 1)));
			Series(new float[] {0, 0, 0}, flat.Compute("cci", 3, level));
		}

		[Fact]
		public void RangeAndFlowIndicators() {
			float[] low = {9, 11, 10, 12, 12, 14, 16, 14};
			float[] high = {11, 13, 13, 15, 14.5f, 16, 19, 17};
			float[] volume = Map(x.Length, i => 10 * (i + 1));
			Bar[] bars = Enumerable.Range(0, x.Length).Select(i => new Bar(x[i], low[i], high[i], x[i], 60 * (i + 1), (int) volume[i])).ToArray();
			Analyzer analyzer = Analyzer(bars);
			Vector l = analyzer.Compute("low", 1), h = analyzer.Compute("high", 1), c = analyzer.Compute("close", 1), v = analyzer.Compute("volume", 1);

			// The first true range has no previous close and is high - low: 11 - 9 = 2.
			float[] tr = Map(x.Length, i => i == 0 ? high[0] - low[0] : new[] {high[i] - low[i], high[i] - x[i - 1], x[i - 1] - low[i]}.Max());
			Series(tr, analyzer.Compute("tr", l, h, c));
			Series(Average(0, tr, 3), analyzer.Compute("atr", l, h, c, 3));

			float total = 0;
			// A running sum of the close's place in the bar's range times volume: bar 2 adds ((11
			// - 10) - (13 - 11)) / 3 × 30 = -10.
			Series(Map(x.Length, i => total += high[i] == low[i] ? 0 : ((x[i] - low[i]) - (high[i] - x[i])) / (high[i] - low[i]) * volume[i]), analyzer.Compute("ad", l, h, c, v));

			// Each value is the later bar's volume times the close change, so the first is 20 × 2
			// = 40, at shift 1.
			float[] raw = Map(x.Length - 1, i => volume[i + 1] * (x[i + 1] - x[i]));
			Series(raw, analyzer.Compute("rawfi", c, v));
			Assert.Equal(1, analyzer.Compute("rawfi", c, v).ArrayShift);
			Vector fi = analyzer.Compute("fi", 2, 0, c, v);
			Series(Average(0, raw, 2), fi);
			Assert.Equal(2, fi.ArrayShift);

			// Method 1 over period 3; bearspower and bullspower subtract it from the low and high
			// of the bar it ends on.
			float[] ema = Average(1, x, 3);
			Vector bears = analyzer.Compute("bearspower", l, 3, 1, c);
			Series(Map(ema.Length, i => low[i + 2] - ema[i]), bears);
			Assert.Equal(2, bears.ArrayShift);
			Series(Map(ema.Length, i => high[i + 2] - ema[i]), analyzer.Compute("bullspower", h, 3, 1, c));

			// psdi: the rise in high over the true range; msdi: the fall in low.
			Vector psdi = analyzer.Compute("psdi", l, h, c), msdi = analyzer.Compute("msdi", l, h, c);
			Series(Map(x.Length - 1, j => high[j + 1] > high[j] ? (high[j + 1] - high[j]) / tr[j + 1] * 100 : 0), psdi);
			Series(Map(x.Length - 1, j => low[j + 1] < low[j] ? (low[j] - low[j + 1]) / tr[j + 1] * 100 : 0), msdi);
			// The first value belongs to bar 1.
			Assert.Equal(new[] {1, 1}, new[] {psdi.ArrayShift, msdi.ArrayShift});

			// regator(3, 1, 0, close, 2, 2): |ma2 two bars back - ma3 one bar back| from bar 3 on.
			Vector regator = analyzer.Compute("regator", 3, 1, 0, c, 2, 2);
			Series(Map(5, j => Math.Abs(Mean(x, j, 2) - Mean(x, j, 3))), regator);
			Assert.Equal(3, regator.ArrayShift);
		}
	}
}
