/*
 * Checks how Analyzer turns ticks and bars into series. Ticks within one minute merge into one
 * bar, and price series come back at scale 1 and resampled into larger buckets. Functions of two
 * series of unequal length line them up at their last bar. Computed results are cached, updated in
 * place as bars change or arrive, and dropped by Clear. Sample gives ten bars whose lows and highs
 * stand clear of their open and close.
 */
using System;
using System.Linq;
using Xunit;
using static Eltatec.StockOptimizer2.Tests.Helpers;

namespace Eltatec.StockOptimizer2.Tests {
	public class AnalyzerTests {
		static readonly float[] open = {10, 11, 12, 11, 13, 14, 12, 15, 16, 14};
		/// <summary>
		/// Each close equals the next bar's open.
		/// </summary>
		static readonly float[] close = {11, 12, 11, 13, 14, 12, 15, 16, 14, 15};

		static Bar[] Sample() {
			Bar[] bars = new Bar[open.Length];
			for (int i = 0; i < bars.Length; i++)
				bars[i] = new Bar(open[i], Math.Min(open[i], close[i]) - 1 - i % 3, Math.Max(open[i], close[i]) + 1 + i % 2, close[i], 60 * (i + 1), 10 * (i + 1));
			return bars;
		}

		[Fact]
		public void TicksMergeWithinTheMinuteAndOpenANewBarAfterIt() {
			Analyzer analyzer = new Analyzer();
			// Ticks at 60, 90 and 119 fall in one minute and form one bar: open 10, low 9, high
			// 12, close 9, time 119 from the last tick, volume 5 + 3 + 1 = 9. The tick at 120
			// opens a second bar.
			analyzer.Add(60, 10f, 5);
			analyzer.Add(90, 12f, 3);
			analyzer.Add(119, 9f, 1);
			analyzer.Add(120, 11f, 2);

			Assert.Equal(2, analyzer.BarVector.Size);
			Bar first = analyzer.BarVector[0];
			Assert.Equal(new Bar(10, 9, 12, 9, 119, 9), first);
			Assert.Equal(new Bar(11, 11, 11, 11, 120, 2), analyzer.BarVector.Current);
			Assert.Equal(120, analyzer.Time);
			Assert.Equal(11f, analyzer.Close);
		}

		[Fact]
		public void PriceSeriesAtScaleOneAndResampledAtFive() {
			Bar[] bars = Sample();
			Analyzer analyzer = Analyzer(bars);
			// At scale 1 each series is the bars' own field. The "HIGH" call shows that names are
			// matched regardless of case.
			Series(bars.Select(b => b.open).ToArray(), analyzer.Compute("open", 1));
			Series(bars.Select(b => b.low).ToArray(), analyzer.Compute("low", 1));
			Series(bars.Select(b => b.high).ToArray(), analyzer.Compute("HIGH", 1));
			Series(close, analyzer.Compute("close", 1));
			Series(bars.Select(b => (float) b.volume).ToArray(), analyzer.Compute("volume", 1));
			Series(bars.Select(b => (b.high + b.low) / 2).ToArray(), analyzer.Compute("median", 1));
			Series(bars.Select(b => (b.high + b.low + b.close) / 3).ToArray(), analyzer.Compute("typical", 1));
			Series(bars.Select(b => (b.high + b.low + 2 * b.close) / 4).ToArray(), analyzer.Compute("weighted", 1));

			// Buckets of 300: times 60..240, 300..540 and 600.
			var buckets = bars.GroupBy(b => b.time / 300).ToArray();
			// A resampled bar takes the first open, the lowest low, the highest high, the last
			// close and the summed volume of its bucket.
			Series(buckets.Select(g => g.First().open).ToArray(), analyzer.Compute("open", 5));
			Series(buckets.Select(g => g.Min(b => b.low)).ToArray(), analyzer.Compute("low", 5));
			Series(buckets.Select(g => g.Max(b => b.high)).ToArray(), analyzer.Compute("high", 5));
			Series(buckets.Select(g => g.Last().close).ToArray(), analyzer.Compute("close", 5));
			Series(buckets.Select(g => (float) g.Sum(b => b.volume)).ToArray(), analyzer.Compute("volume", 5));
			// Buckets of 120: the first holds the bar at 60 alone.
			Series(bars.GroupBy(b => b.time / 120).Select(g => (float) g.Sum(b => b.volume)).ToArray(), analyzer.Compute("volume", 2));

			// Built bar by bar, the resampled series come out the same.
			Analyzer stepwise = Analyzer(new Bar[0]);
			// Computing after each Add makes the resampled series grow through partial buckets,
			// such as 60..240 before 300 arrives, and the result still matches the one built from
			// all the bars at once.
			foreach (Bar bar in bars) {
				stepwise.Add(bar);
				stepwise.Compute("volume", 5);
				stepwise.Compute("high", 5);
			}
			Series(buckets.Select(g => (float) g.Sum(b => b.volume)).ToArray(), stepwise.Compute("volume", 5));
			Series(buckets.Select(g => g.Max(b => b.high)).ToArray(), stepwise.Compute("high", 5));
		}

		[Fact]
		public void ArithmeticAlignsSeriesAtTheirEnds() {
			Analyzer analyzer = Analyzer(Sample());
			Vector a = analyzer.Compute("close", 1);
			Vector b = analyzer.Compute("close", 5);
			// a holds 10 closes, and b holds the 3 bucket closes 13, 14 and 15, which are the
			// closes of bars 3, 8 and 9. Binary functions align the two series at the last bar, so
			// only the last 3 closes, 16, 14 and 15, pair with b.
			float[] tail = close.Skip(7).ToArray();
			float[] bb = {13, 14, 15};
			Series(Map(3, i => tail[i] + bb[i]), analyzer.Compute("add", a, b));
			Series(Map(3, i => tail[i] - bb[i]), analyzer.Compute("sub", a, b));
			Series(Map(3, i => bb[i] - tail[i]), analyzer.Compute("sub", b, a));
			Series(Map(3, i => tail[i] * bb[i]), analyzer.Compute("mul", a, b));
			Series(Map(3, i => tail[i] / bb[i]), analyzer.Compute("div", a, b));
			// With a plain number as the second argument, the full length of 10 is kept.
			Series(Map(10, i => close[i] * 0.5f), analyzer.Compute("smul", a, 0.5f));
			Vector difference = analyzer.Compute("sub", a, analyzer.Compute("open", 1));
			Series(Map(10, i => Math.Abs(close[i] - open[i])), analyzer.Compute("abs", difference));
			// a / (a - a) divides by zero in every element and is expected to give 0 there.
			Series(new float[10], analyzer.Compute("div", a, analyzer.Compute("sub", a, a)));
		}

		[Fact]
		public void ResultsAreExtendedInPlaceAndClearedWithTheBars() {
			// Bars(10, 11, 12) gives three bars with those closes, so a 2-bar average over them
			// has 2 values.
			Analyzer analyzer = Analyzer(Bars(10, 11, 12));
			Vector average = analyzer.Compute("ma", 2, 0, analyzer.Compute("close", 1));
			Series(new float[] {10.5f, 11.5f}, average);
			// The same name and arguments return the very same Vector object.
			Assert.Same(average, analyzer.Compute("ma", 2, 0, analyzer.Compute("close", 1)));

			// A tick at 180 lands in the last bar and raises its close from 12 to 14. The same
			// average object then reads 10.5, 12.5.
			analyzer.Add(180, 14f, 1);
			Assert.Same(average, analyzer.Compute("ma", 2, 0, analyzer.Compute("close", 1)));
			Series(new float[] {10.5f, 12.5f}, average);

			// A tick at 240 starts a fourth bar, so the average gains a third value, (14 + 16) / 2
			// = 15, while 10.5 stays.
			analyzer.Add(240, 16f, 1);
			Assert.Same(average, analyzer.Compute("ma", 2, 0, analyzer.Compute("close", 1)));
			Series(new float[] {10.5f, 12.5f, 15f}, average);

			// Clear drops both the bars and the cache. close has no data and gives null, and a
			// later ma is a new object over the new bars 20 and 22, giving 21.
			analyzer.Clear();
			Assert.Equal(0, analyzer.BarVector.Size);
			Assert.Null(analyzer.Compute("close", 1));
			analyzer.Add(Bars(20, 22));
			Vector fresh = analyzer.Compute("ma", 2, 0, analyzer.Compute("close", 1));
			Assert.NotSame(average, fresh);
			Series(new float[] {21}, fresh);
		}
	}
}
