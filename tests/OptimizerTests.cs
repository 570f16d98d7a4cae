/*
 * Runs the optimizer end to end on small hand-built price series and checks the deals, balances,
 * rankings and correlations it reports. The progress callback sets a wait handle once it reports
 * 100 and 100. The tests wait on that handle with a timeout before reading any result, so a run
 * that never reaches that report fails instead of hanging. Create fixes the settings shared by
 * most tests, Journal builds a second setup with its own costs and timing, and Find and Deal pick
 * out strategies and deal fields for the asserts.
 */
using System;
using System.Linq;
using System.Threading;
using Eltatec.StockOptimizer2.Core;
using Eltatec.StockOptimizer2.Trades;
using Xunit;
using static Eltatec.StockOptimizer2.Tests.Helpers;

namespace Eltatec.StockOptimizer2.Tests {
	public class OptimizerTests {
		// Scale 0.5 and spread 2: a long bought at close 20 pays 21, one point is 0.5.
		static readonly float[] closes = {5, 20, 22, 26, 18, 8, 5};

		static Optimizer Create(Trade[] trades, TradeVariable[] variables, Bar[] bars, OptimizerCallback callback) {
			// Settings here are scale 0.5 and spread 2, with no entry interval, no delay and no
			// price order. The -3 sits where Journal passes its long swap and is recorded on a
			// deal as +3.
			return new Optimizer(trades, new TradeStrategy(variables), Functions(), bars, 0.5f, 2f, 0f, -3f, -1f, 0, 0, null, callback);
		}

		static Optimizer Run(Func<OptimizerCallback, Optimizer> create) {
			ManualResetEvent ended = new ManualResetEvent(false);
			// Only the final report sets the handle; any earlier progress call is ignored.
			Optimizer optimizer = create((c, s) => { if (c == 100 && s == 100) ended.Set(); });
			optimizer.Start();
			// The 20-second timeout turns a run that never reports completion into a failed
			// assert.
			Assert.True(ended.WaitOne(20000));
			return optimizer;
		}

		static Optimizer Run(Bar[] bars, TradeVariable[] variables, params Trade[] trades) {
			return Run(callback => Create(trades, variables, bars, callback));
		}

		// One price a bar, 60 apart from start; one long rule over the levels in turn, scale 1 and
		// spread 0.5. The journal is the last level's.
		static TradeJournal Journal(long start, float longSwap, long interval, long delay, string[] order, params int[] levels) {
			float[] prices = {90, 95, 105, 110, 98, 92, 101, 120, 80, 85};
			// Each bar has open, low, high and close equal to its price and volume 1, so a close
			// rule sees exactly the listed prices at times start, start + 60 and so on.
			Bar[] bars = prices.Select((p, i) => new Bar(p, p, p, p, start + 60 * i, 1)).ToArray();
			// The three zeros are the SL, TP and TS expressions.
			Trade[] trades = { new TextTrade(TradeType.Long, "close(1) > $level", "close(1) < 95", "0", "0", "0") };
			// Each level yields one strategy, found here by its level value.
			return Run(callback => new Optimizer(trades, new TradeStrategy(new TradeVariable[] { new ValuesVariable("level", levels) }), Functions(), bars, 1f, 0.5f, 0f, longSwap, 0f, interval, delay, order, callback))
				.OptimizedStrategies.Single(s => s["level"] == levels[levels.Length - 1]).Journal;
		}

		static object[] Deal(TradeDeal deal) {
			return new object[] {deal.InTime, deal.InPrice, deal.OutTime, deal.OutPrice, deal.Swap};
		}

		static TradeStrategy Find(Optimizer optimizer, string name1, int value1, string name2, int value2) {
			return optimizer.OptimizedStrategies.Single(s => s[name1] == value1 && s[name2] == value2);
		}

		[Fact]
		public void EveryCombinationIsTriedAndRankedByBalance() {
			Optimizer optimizer = Run(Bars(closes), new TradeVariable[] { new ValuesVariable("level", new int[] {10, 19}), new ValuesVariable("tp", new int[] {0, 8}) },
				new TextTrade(TradeType.Long, "close(1) > $level", "close(1) < $level", "0", "$tp", "0"));
			// Two values each for level and tp give 2 × 2 = 4 combinations.
			Assert.Equal(4, optimizer.ValueCount);
			TradeStrategy[] ranked = optimizer.OptimizedStrategies;
			Assert.Equal(new[] {"19 8", "10 8", "19 0", "10 0"}, ranked.Select(s => s["level"] + " " + s["tp"]));
			Assert.All(ranked, s => Assert.True(s.IsOptimized));
			// The balances are 5000 times each deal's points at scale 0.5. With tp 8 either level
			// closes at +10; level 19 without tp closes at close 18 for (18 - 21) / 0.5 = -6, and
			// level 10 at close 8 for -26.
			Assert.Equal(new float[] {50000, 50000, -30000, -130000}, ranked.Select(s => (float) Math.Round(s.Balance)));

			// Take profit: 10 points at close 26 reach tp 8.
			TradeDeal deal = ranked[0].Journal[0];
			Assert.Equal(1, ranked[0].Journal.Size);
			Assert.Equal(new object[] {120L, 21f, 240L, 26f}, new object[] {deal.InTime, deal.InPrice, deal.OutTime, deal.OutPrice});
			Assert.True(deal.CloseTakeProfit);
			Assert.False(deal.CloseCondition || deal.CloseFromStopLoss);
			// End rule: close 8 falls below level 10.
			deal = ranked[3].Journal[0];
			Assert.Equal(new object[] {120L, 21f, 360L, 8f}, new object[] {deal.InTime, deal.InPrice, deal.OutTime, deal.OutPrice});
			Assert.True(deal.CloseCondition);
			Assert.False(deal.CloseTakeProfit || deal.CloseFromStopLoss);

			// Each variable against the balance at scale 1 less spread: -15, -5, 3, 3.
			Assert.Equal(new[] {"level", "tp"}, optimizer.Correlations.Select(c => c.Name).OrderBy(n => n));
			// Level deviations of ±4.5 around 14.5 against balance deviations -11.5, -1.5, 6.5,
			// 6.5 around -3.5 give a covariance sum of 45 and square sums of 81 and 219.
			Assert.Equal(45 / Math.Sqrt(81 * 219), optimizer.Correlations.Single(c => c.Name == "level").Value, 4);
			// tp deviations of ±4 give a covariance sum of 104 and a square sum of 64 against the
			// same 219.
			Assert.Equal(104 / Math.Sqrt(64 * 219), optimizer.Correlations.Single(c => c.Name == "tp").Value, 4);
		}

		[Fact]
		public void StopLossMaxTimeExitsAndEntryIntervalAndDelay() {
			Optimizer optimizer = Run(Bars(closes), new TradeVariable[] { new ValuesVariable("sl", new int[] {0, 4}), new ValuesVariable("max", new int[] {0, 120}) },
				new TextTrade(TradeType.Long, "close(1) > 10", "close(1) < 10", "$sl", "0", "0", "$max"));

			// Stop loss: close 18 loses 6 points against sl 4.
			TradeDeal deal = Find(optimizer, "sl", 4, "max", 0).Journal[0];
			// Closes 22 and 26 give +2 and +10 points first, so the stop is not reached before
			// time 300.
			Assert.Equal(new object[] {300L, 18f}, new object[] {deal.OutTime, deal.OutPrice});
			Assert.True(deal.CloseFromStopLoss);
			Assert.False(deal.CloseCondition || deal.CloseTakeProfit);

			// Max time: 120 after the entry at 120, before the stop loss at 300; it carries the
			// stop-loss flag, as every forced exit but take profit does.
			foreach (int sl in new[] {0, 4}) {
				deal = Find(optimizer, "sl", sl, "max", 120).Journal[0];
				Assert.Equal(new object[] {240L, 26f}, new object[] {deal.OutTime, deal.OutPrice});
				Assert.True(deal.CloseFromStopLoss);
				Assert.False(deal.CloseCondition || deal.CloseTakeProfit);
			}
			// With neither limit the deal runs until the end rule sees close 8 below 10.
			Assert.True(Find(optimizer, "sl", 0, "max", 0).Journal[0].CloseCondition);

			// Interval 300: the start at 420 is within 300 of the entry at 180, so the next entry
			// waits for the start at 480.
			TradeJournal journal = Journal(60, 0, 300, 0, null, 100);
			Assert.Equal(2, journal.Size);
			// Level 100 first starts at 180 on price 105, entering at 105 + 0.5; the exit comes on
			// 92, below 95, at 360.
			Assert.Equal(new object[] {180L, 105.5f, 360L, 92f, 0f}, Deal(journal[0]));
			// The start at 480 on price 120 enters at 120.5 and closes on price 80 at the next
			// bar.
			Assert.Equal(new object[] {480L, 120.5f, 540L, 80f, 0f}, Deal(journal[1]));

			// Delay 120: the starts at 180 and 420 enter at 300 and 540, at those bars' prices.
			journal = Journal(60, 0, 0, 120, null, 100);
			Assert.Equal(2, journal.Size);
			// The entry price is the delayed bar's price plus spread, 98 + 0.5, and the exit on 92
			// comes at the very next bar.
			Assert.Equal(new object[] {300L, 98.5f, 360L, 92f, 0f}, Deal(journal[0]));
			Assert.Equal(new object[] {540L, 80.5f, 600L, 85f, 0f}, Deal(journal[1]));
			// A start still pending when a pass ends (level 115 at 480, delay 180) is not carried
			// into the next pass (level 100).
			journal = Journal(60, 0, 0, 180, null, 115, 100);
			Assert.Equal(1, journal.Size);
			// Level 115 first starts at 480 on 120, and 480 + 180 = 660 lies past the last bar at
			// 600. In the level 100 pass the start at 180 enters at 360 on 92.5, and since 101 and
			// 120 stay above 95 the exit is on 80 at 540.
			Assert.Equal(new object[] {360L, 92.5f, 540L, 80f, 0f}, Deal(journal[0]));
		}

		[Fact]
		public void ShortDealsPayTheSpreadOnExitAndSwapIsChargedOnceAcrossADay() {
			float[] prices = {5, 20, 22, 26, 8, 12};
			// Bar times 86220 to 86520 put one bar exactly on midnight, 86400.
			Bar[] bars = Bars(prices).Select((b, i) => new Bar(b.open, b.low, b.high, b.close, 86220 + 60 * i, 1)).ToArray();
			Optimizer optimizer = Run(bars, new TradeVariable[0],
				new TextTrade(TradeType.Long, "close(1) > 10", "close(1) < 10", "0", "0", "0"),
				new TextTrade(TradeType.Short, "close(1) < 10", "close(1) > 10", "0", "0", "0"));
			// With no variables there is one strategy, holding both the long and the short deals.
			TradeJournal journal = optimizer.OptimizedStrategies.Single().Journal;
			Assert.Equal(2, journal.Size);
			// The long is held over midnight (86400) and charged the long swap of 3 once.
			Assert.Equal(new object[] {TradeType.Long, 86280L, 21f, 86460L, 8f, 3f}, new object[] {journal[0].Type, journal[0].InTime, journal[0].InPrice, journal[0].OutTime, journal[0].OutPrice, journal[0].Swap});
			// The short enters on close 8 at 8 and exits on close 12 at 12 + 2 × 0.5 = 13.
			Assert.Equal(new object[] {TradeType.Short, 86460L, 8f, 86520L, 13f, 0f}, new object[] {journal[1].Type, journal[1].InTime, journal[1].InPrice, journal[1].OutTime, journal[1].OutPrice, journal[1].Swap});
			// The long gives (8 - 21) / 0.5 - 3 = -29 and the short (8 - 13) / 0.5 = -10.
			Assert.Equal(-39f, journal.GetReport(0.5f, 0, 0).TotalBalance);

			// Four prices a bar: the deal held over midnight pays the long swap of 2 once.
			journal = Journal(86220, 2, 0, 0, new[] {"open", "low", "high", "close"}, 100);
			Assert.Equal(2, journal.Size);
			// The first deal enters on 105 at 86340 and exits on 92 at 86520, across midnight; the
			// swap argument 2 is recorded as -2.
			Assert.Equal(new object[] {86340L, 105.5f, 86520L, 92f, -2f}, Deal(journal[0]));
			// The second deal opens and closes after midnight, so no swap is charged.
			Assert.Equal(new object[] {86580L, 101.5f, 86700L, 80f, 0f}, Deal(journal[1]));
		}

		[Fact]
		public void UnknownFunctionEndsWithNoStrategies() {
			// The start rule calls a function name the analyzer does not know.
			Optimizer optimizer = Run(Bars(closes), new TradeVariable[0], new TextTrade(TradeType.Long, "nosuch(1) > 10", "close(1) < 10", "0", "0", "0"));
			// The run still sends its final report, since Run waits for it, but leaves no ranked
			// strategies.
			Assert.Null(optimizer.OptimizedStrategies);
			Assert.True(optimizer.IsCompleted);
		}

		static Optimizer Long(ManualResetEvent started, ManualResetEvent ended, Func<int> count) {
			// 1500 bars of a sine swinging 5 either side of 100.
			Bar[] bars = Bars(Map(1500, i => (float) (100 + 5 * Math.Sin(i / 10.0))));
			return Create(new Trade[] { new TextTrade(TradeType.Long, "close(1) > ma($p, 0, close(1))", "close(1) < ma($p, 0, close(1))", "0", "0", "0") },
				new TradeVariable[] { new RangeVariable("p", 2, 21, 1) }, bars, (c, s) => {
					count();
					// Any report other than the final one marks the run as started.
					if (c == 100 && s == 100) ended.Set(); else started.Set();
				});
		}

		[Fact]
		public void PauseResumeAndCompletion() {
			ManualResetEvent started = new ManualResetEvent(false), ended = new ManualResetEvent(false);
			int calls = 0;
			Optimizer optimizer = Long(started, ended, () => Interlocked.Increment(ref calls));
			// Before the first Start the optimizer counts as completed, and Pause then throws.
			Assert.True(optimizer.IsCompleted);
			Assert.Throws<InvalidOperationException>(() => optimizer.Pause());

			optimizer.Start();
			Assert.True(started.WaitOne(20000));
			optimizer.Pause();
			// The first sleep lets a callback already under way finish before the count is read;
			// the second shows that no further calls come while paused.
			Thread.Sleep(100);
			int paused = Volatile.Read(ref calls);
			Thread.Sleep(400);
			Assert.Equal(paused, Volatile.Read(ref calls));
			Assert.False(optimizer.IsCompleted);

			// Start after Pause resumes the same run, which then reaches its final report.
			optimizer.Start();
			Assert.True(ended.WaitOne(60000));
			Assert.True(optimizer.IsCompleted);
			Assert.Equal(20, optimizer.OptimizedStrategies.Length);
		}

		[Fact]
		public void AbortEndsARun() {
			ManualResetEvent started = new ManualResetEvent(false), ended = new ManualResetEvent(false);
			Optimizer optimizer = Long(started, ended, () => 0);
			optimizer.Start();
			Assert.True(started.WaitOne(20000));
			// Abort still leads to the final 100 and 100 report, but leaves no strategies.
			optimizer.Abort();
			Assert.True(ended.WaitOne(20000));
			Assert.Null(optimizer.OptimizedStrategies);
			Assert.True(optimizer.IsCompleted);
		}
	}
}
