/*
 * Checks three trade parts on their own: a text trade's variable substitution and rule evaluation
 * on a small analyzer, a journal's balance report, and the running correlation between a
 * variable's values and results.
 */
using Eltatec.StockOptimizer2.Core;
using Eltatec.StockOptimizer2.Trades;
using Xunit;

namespace Eltatec.StockOptimizer2.Tests {
	public class TradeTests {
		[Fact]
		public void TextTradeSubstitutesVariablesAndEvaluatesRules() {
			// "s" comes first and is a prefix of "sl": only the whole name is replaced.
			TradeStrategy strategy = new TradeStrategy(new TradeVariable[] {
				new ConstantVariable("s", 4), new RangeVariable("period", 3, 3, 1), new ValuesVariable("sl", new int[] {25}) });
			TextTrade trade = new TextTrade(TradeType.Long, "close(1) > ma($period, 0, close(1))", "close(1) < ma($period, 0, close(1))",
				"$sl", "$sl * 2", "$s", "60 * 5");
			Analyzer analyzer = Helpers.Analyzer(10, 11);
			// Setup substitutes the strategy's values and evaluates the four number expressions as
			// 25, 25 × 2, 4 and 60 × 5.
			trade.Setup(strategy, analyzer);

			Assert.Equal(25f, trade.SL);
			Assert.Equal(50f, trade.TP);
			Assert.Equal(4f, trade.TS);
			Assert.Equal(300, trade.MaxTime);
			// Two bars are too few for a three-bar average, so both rules are Undefined.
			Assert.Equal(TradeBoolean.Undefined, trade.Start(analyzer));
			Assert.Equal(TradeBoolean.Undefined, trade.End(analyzer));

			analyzer.Add(Helpers.Bars(10, 11, 15)[2]);
			// With 15 added, the average of 10, 11 and 15 is 12, so 15 > 12 starts the trade and
			// 15 < 12 does not end it.
			Assert.Equal(TradeBoolean.True, trade.Start(analyzer));
			Assert.Equal(TradeBoolean.False, trade.End(analyzer));
		}

		[Fact]
		public void ReportSumsLongAndShortDealsLessCosts() {
			TradeDeal gain = new TradeDeal(TradeType.Long, 60, 100f, 120, 104f);
			gain.Swap = 0.5f;
			TradeDeal loss = new TradeDeal(TradeType.Short, 60, 110f, 120, 113f);
			TradeJournal journal = new TradeJournal();
			journal.Add(gain);
			journal.Add(loss);

			// Long: 4 / 0.5 - 1 - 2 - 0.5 = 4.5; short: -3 / 0.5 - 1 - 2 = -9.
			Assert.Equal(-4.5f, journal.GetReport(0.5f, 1f, 2f).TotalBalance);
			Assert.Equal(0f, new TradeJournal().GetReport().TotalBalance);
		}

		[Fact]
		public void CorrelationOfRisingFallingAndConstantRelations() {
			Correlation rising = new Correlation("a");
			Correlation falling = new Correlation("b");
			Correlation constant = new Correlation("c");
			Assert.Equal(0f, rising.Value);
			int[] values = {1, 2, 4, 5};
			foreach (int v in values) {
				rising.Correlate(v, 3f * v + 1);
				falling.Correlate(v, 7.3f - 2f * v);
				constant.Correlate(v, 7.3f);
			}
			Assert.Equal(1f, rising.Value, 5);
			Assert.Equal(-1f, falling.Value, 5);
			// Constant results have no spread, and the value is 0.
			Assert.Equal(0f, constant.Value);

			Correlation noisy = new Correlation("d");
			noisy.Correlate(1, 1f);
			noisy.Correlate(2, 3f);
			noisy.Correlate(3, 2f);
			// Deviations -1, 0, 1 and -1, 1, 0 give a covariance sum of 1 over square sums of 2
			// and 2, so 1 / 2.
			Assert.Equal(0.5f, noisy.Value, 5);
		}
	}
}
