/*
 * Checks the smaller parts the optimizer works with: extension functions over price series, trade
 * variables that enumerate, restart and freeze when cloned, and strategy lookup and cloning. It
 * also checks TradeManager, which arms and fires its start rule, tracks a deal's draw-down and
 * draw-up, and moves a trailing stop. Manager builds a long or short TextTrade with fixed rules
 * over a given or new analyzer. The last case checks the three results of a text signal.
 */
using System;
using Eltatec.StockOptimizer2.Core;
using Eltatec.StockOptimizer2.Trades;
using Xunit;
using static Eltatec.StockOptimizer2.Tests.Helpers;

namespace Eltatec.StockOptimizer2.Tests {
	public class CoreTests {
		[Fact]
		public void ExtensionFunctions() {
			Analyzer analyzer = Analyzer(10.126f, 11.874f, 12.5f);
			Vector open = analyzer.Compute("open", 1), close = analyzer.Compute("close", 1);
			// switch with 1 returns its third argument and with 0 its second, each as the same
			// object.
			Assert.Same(close, analyzer.Compute("switch", 1, open, close));
			Assert.Same(open, analyzer.Compute("switch", 0, open, close));

			string[] names = {"open", "low", "high", "close", "volume", "median", "typical", "weighted"};
			// Modes 0 to 7 of primary give the same cached series as the names in this order, and
			// mode 8 returns its extra argument.
			for (int mode = 0; mode < names.Length; mode++)
				Assert.Same(analyzer.Compute(names[mode], 1), analyzer.Compute("primary", 1, mode));
			Assert.Same(close, analyzer.Compute("primary", 1, 8, close));

			Series(new float[] {7}, analyzer.Compute("number", 7));
			// With 0 digits, 12.5 becomes 12, so halves round to the even neighbour, while 10.126
			// and 11.874 become 10 and 12.
			Series(new float[] {10.13f, 11.87f, 12.5f}, analyzer.Compute("round", close, 2));
			Series(new float[] {10, 12, 12}, analyzer.Compute("round", close, 0));
		}

		[Fact]
		public void VariablesEnumerateRestartCountAndFreeze() {
			// Bounds given high to low are put in order: 20 down to 10 in steps of 5 gives 10, 15
			// and 20, starting at 10.
			RangeVariable range = new RangeVariable("r", 20, 10, 5);
			Assert.Equal(3, range.ValueCount);
			Assert.Equal(10, range.Value);
			Assert.True(range.NextValue());
			Assert.Equal(15, range.Value);
			// A clone freezes the current value. It is a ConstantVariable at 15 with one value
			// that never advances, whatever the original does next.
			TradeVariable frozen = (TradeVariable) range.Clone();
			Assert.True(range.NextValue());
			// Past the last value, NextValue keeps returning false, and Restart goes back to the
			// first value.
			Assert.False(range.NextValue());
			Assert.False(range.NextValue());
			range.Restart();
			Assert.Equal(10, range.Value);
			Assert.IsType<ConstantVariable>(frozen);
			Assert.Equal(15, frozen.Value);
			Assert.Equal(1, frozen.ValueCount);
			Assert.False(frozen.NextValue());
			// A step of 0 counts by 1; a negative one by its size.
			Assert.Equal(11, new RangeVariable("z", 10, 20, 0).ValueCount);
			// With a step of -5 the values are again 10, 15 and 20.
			range = new RangeVariable("n", 10, 20, -5);
			Assert.Equal(3, range.ValueCount);
			Assert.True(range.NextValue());
			Assert.Equal(15, range.Value);

			// Values keep the given order, 3, 1, 4, rather than being sorted, and an empty list
			// throws.
			ValuesVariable values = new ValuesVariable("v", new int[] {3, 1, 4});
			Assert.Equal(3, values.ValueCount);
			Assert.True(values.NextValue());
			Assert.Equal(1, ((TradeVariable) values.Clone()).Value);
			Assert.True(values.NextValue());
			Assert.Equal(4, values.Value);
			Assert.False(values.NextValue());
			Assert.False(values.NextValue());
			values.Restart();
			Assert.Equal(3, values.Value);
			Assert.Throws<ArgumentOutOfRangeException>(() => new ValuesVariable("e", new int[0]));
		}

		[Fact]
		public void StrategyLooksUpVariablesAndClonesFrozenWithAFreshJournal() {
			// a advances once to 2 and b is fixed at 7. An unknown name reads as 0.
			TradeStrategy strategy = new TradeStrategy(new TradeVariable[] { new RangeVariable("a", 1, 3, 1), new ConstantVariable("b", 7) });
			strategy.Variables[0].NextValue();
			strategy.Journal.Add(new TradeDeal(TradeType.Long, 60, 1f));
			Assert.Equal(2, strategy["a"]);
			Assert.Equal(7, strategy["b"]);
			Assert.Equal(0, strategy["c"]);
			Assert.False(strategy.IsOptimized);

			// The clone is marked optimized and keeps the variable values. It starts with an empty
			// journal, while the original keeps its deal.
			TradeStrategy clone = (TradeStrategy) strategy.Clone();
			Assert.True(clone.IsOptimized);
			Assert.Equal(2, clone["a"]);
			Assert.Equal(0, clone.Journal.Size);
			Assert.Equal(1, strategy.Journal.Size);
		}

		/// <summary>
		/// The trade opens when the last close exceeds 10 and ends when it falls below 5. ts is the
		/// last text: the trailing-stop case sets it to 20, and "0" leaves the trailing stop off,
		/// as that case's final check shows.
		/// </summary>
		static TradeManager Manager(TradeType type, string ts, Analyzer analyzer) {
			TextTrade trade = new TextTrade(type, "close(1) > 10", "close(1) < 5", "0", "0", ts);
			trade.Setup(new TradeStrategy(new TradeVariable[0]), analyzer ?? Analyzer());
			return new TradeManager(trade);
		}

		[Fact]
		public void StartArmsOnAFalseStartWithADefinedEndThenFiresOnce() {
			Analyzer analyzer = Analyzer();
			TradeManager manager = Manager(TradeType.Long, "0", analyzer);
			// With no bars, Start is false and trading is not armed.
			Assert.False(manager.Start(analyzer));
			Assert.False(manager.CanTrade);

			// A signal already true when data begins is not taken.
			analyzer.Add(60, 12f, 1);
			// A start rule that is already true on the first bar is not taken.
			Assert.False(manager.Start(analyzer));
			Assert.False(manager.Start(analyzer));

			// A tick at the same time, 60, merges into that bar and drops its close to 8. Start is
			// then false and the end rule can be computed, so trading is armed.
			analyzer.Add(60, 8f, 1);
			Assert.False(manager.Start(analyzer));
			Assert.True(manager.CanTrade);
			analyzer.Add(60, 9f, 1);
			Assert.False(manager.Start(analyzer));
			// Only the change to true fires: Start is true once at 12 and false when asked again.
			// End turns true when the close drops to 4.
			analyzer.Add(60, 12f, 1);
			Assert.True(manager.Start(analyzer));
			Assert.False(manager.Start(analyzer));
			Assert.False(manager.End(analyzer));
			analyzer.Add(60, 4f, 1);
			Assert.True(manager.End(analyzer));
		}

		[Fact]
		public void DrawDownAndDrawUpForLongAndShort() {
			// For a long deal at 100, the draw-down keeps the lowest price, 98, and the draw-up
			// keeps the highest, 103.
			TradeManager manager = Manager(TradeType.Long, "0", null);
			manager.Deal = new TradeDeal(TradeType.Long, 60, 100f);
			manager.RecalculDrawDown(98f, 1f);
			manager.RecalculDrawDown(99f, 1f);
			manager.RecalculDrawUp(103f, 1f);
			manager.RecalculDrawUp(101f, 1f);
			Assert.Equal(98f, manager.Deal.DrawDown);
			Assert.Equal(103f, manager.Deal.DrawUp);

			// For a short deal the extremes swap and the second argument is added: the highest
			// price 101 plus 1 gives 102, and the lowest 96 plus 1 gives 97.
			manager = Manager(TradeType.Short, "0", null);
			manager.Deal = new TradeDeal(TradeType.Short, 60, 100f);
			manager.RecalculDrawDown(101f, 1f);
			manager.RecalculDrawDown(99f, 1f);
			manager.RecalculDrawUp(96f, 1f);
			manager.RecalculDrawUp(98f, 1f);
			Assert.Equal(102f, manager.Deal.DrawDown);
			Assert.Equal(97f, manager.Deal.DrawUp);
		}

		[Fact]
		public void TrailingStopActivatesAndFollowsTheBestClose() {
			foreach (TradeType type in new[] {TradeType.Long, TradeType.Short}) {
				// better is the favourable direction of a one-point price move for each deal type.
				float better = type == TradeType.Long ? 1 : -1;
				TradeManager manager = Manager(type, "20", null);
				manager.Deal = new TradeDeal(type, 60, 100f);
				// With ts at 20, the trailing stop stays off at 17.4 and turns on at 18 with a
				// stop of 2, and the deal is not yet marked as changed. A value of 30 then moves
				// the stop to -10 and marks the deal. The asserted stops equal 20 minus the third
				// argument.
				Assert.False(manager.RecalculateTralling(100 + better, 2f, 17.4f));
				Assert.False(manager.TrallingEnable);

				Assert.True(manager.RecalculateTralling(100 + better, 2f, 18f));
				Assert.True(manager.TrallingEnable);
				Assert.Equal(2f, manager.StopLoss);
				Assert.False(manager.Deal.ChangeTrailingStop);

				Assert.True(manager.RecalculateTralling(100 + 3 * better, 2f, 30f));
				Assert.Equal(-10f, manager.StopLoss);
				Assert.True(manager.Deal.ChangeTrailingStop);
				// A smaller value, 25, leaves the stop at -10 and returns false, so the stop only
				// moves one way.
				Assert.False(manager.RecalculateTralling(100 + 2 * better, 2f, 25f));
				Assert.Equal(-10f, manager.StopLoss);
			}
			TradeManager off = Manager(TradeType.Long, "0", null);
			// With ts at 0, even 1000 does not turn the trailing stop on.
			Assert.False(off.RecalculateTralling(200f, 2f, 1000f));
		}

		[Fact]
		public void TextSignalGivesItsRuleResult() {
			Analyzer analyzer = Analyzer(10, 11, 12);
			// Check gives True or False when the rule can be computed, and Undefined when ma(5)
			// has only 3 bars. An unknown name throws at Compile.
			TextTradeSignal signal = new TextTradeSignal("close(1) > 11");
			signal.Compile(analyzer);
			Assert.Equal(TradeBoolean.True, signal.Check(analyzer));
			signal = new TextTradeSignal("close(1) > 12");
			signal.Compile(analyzer);
			Assert.Equal(TradeBoolean.False, signal.Check(analyzer));
			signal = new TextTradeSignal("close(1) > ma(5, 0, close(1))");
			signal.Compile(analyzer);
			Assert.Equal(TradeBoolean.Undefined, signal.Check(analyzer));
			Assert.Throws<ArgumentException>(() => new TextTradeSignal("nosuch(1)").Compile(analyzer));
		}
	}
}
