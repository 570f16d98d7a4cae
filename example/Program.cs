/*
 * Drives the library end to end on made-up data. It builds 400 one-minute bars, lists the
 * functions that rules may call, and sets up one long trade whose rules use two strategy
 * variables. The Optimizer gets a progress callback, and Main waits on an event that the callback
 * sets once both figures reach 100. Main then prints each optimized strategy's values, balance and
 * deal count, the deals of the first strategy and each variable's correlation with balance.
 */
using System;
using System.Threading;

using Eltatec.StockOptimizer2;
using Eltatec.StockOptimizer2.Core;
using Eltatec.StockOptimizer2.Toolbox;
using Eltatec.StockOptimizer2.Trades;

/// <summary>
/// Plays the library's caller: optimizes one long rule with two variables over bars made here.
/// </summary>
class Program {
	static void Main() {
		// A price path with a slow and a fast swing, one bar a minute.
		Bar[] bars = new Bar[400];
		// The first bar opens at 100, and each later bar opens at the previous close.
		float previous = 100;
		for (int i = 0; i < bars.Length; i++) {
			// The close is three sine swings of amplitude 5, 2 and 1 around 100, rounded to two
			// decimals.
			float close = (float) Math.Round(100 + 5 * Math.Sin(i / 15.0) + 2 * Math.Sin(i / 4.0) + Math.Sin(i * 1.7), 2);
			// Bar takes open, low, high, close, time and volume. Low and high reach 0.3 beyond the
			// open and close, time steps by 60 starting from 60, and volume cycles from 100 to
			// 106.
			bars[i] = new Bar(previous, Math.Min(previous, close) - 0.3f, Math.Max(previous, close) + 0.3f, close, 60 * (i + 1), 100 + i % 7);
			previous = close;
		}

		Function[] functions = {
			new MA(), new BaseMACD(), new SignalMACD(), new RSI(), new TR(), new ATR(), new AD(), new BearsPower(),
			new BullsPower(), new CCI(), new RawFI(), new FI(), new MFI(), new Momentum(), new PSDI(), new MSDI(), new ReGator(),
			new SwitchFunction(), new PrimaryFunction(), new Number(), new RoundFunction()
		};

		// $period and $sl in the rule texts name the two variables of the strategy below.
		Trade[] trades = {
			new TextTrade(TradeType.Long, "close(1) > ma($period, 0, close(1))", "close(1) < ma($period, 0, close(1))", "$sl", "0", "0")
		};
		// period runs 5, 10, 15, 20, and sl takes 40, 100 or 300.
		TradeStrategy strategy = new TradeStrategy(new TradeVariable[] {
			new RangeVariable("period", 5, 20, 5), new ValuesVariable("sl", new int[] {40, 100, 300})
		});

		ManualResetEvent ended = new ManualResetEvent(false);
		int shownCompleted = -1, shownStage = -1;
		Optimizer optimizer = new Optimizer(trades, strategy, functions, bars, 0.01f, 2, 1, -5, -5, 0, 0, null,
			delegate(int completed, int stage) {
				// The line is rewritten only when a figure changes, and the carriage return makes
				// each update overwrite the same console line.
				if (completed != shownCompleted || stage != shownStage)
					Console.Write("\rcompleted {0,3}%, pass {1,3}%", shownCompleted = completed, shownStage = stage);
				// Main blocks below until the callback reports 100 for both figures.
				if (completed == 100 && stage == 100)
					ended.Set();
			});
		optimizer.Start();
		ended.WaitOne();
		Console.WriteLine();

		// A null list is how a failed optimization shows here.
		if (optimizer.OptimizedStrategies == null) {
			Console.WriteLine("The optimization failed.");
			return;
		}

		foreach (TradeStrategy s in optimizer.OptimizedStrategies)
			Console.WriteLine("period={0,2} sl={1,3}  balance {2,9:F1}  deals {3}", s["period"], s["sl"], s.Balance, s.Journal.Size);

		// The first strategy in the list is the one printed as the best.
		TradeJournal best = optimizer.OptimizedStrategies[0].Journal;
		Console.WriteLine("Deals of the best strategy:");
		for (int i = 0; i < best.Size; i++) {
			TradeDeal d = best[i];
			// Stop loss is checked first, then take profit, then the end rule. A deal with none of
			// these flags set is printed as still open at the end.
			string reason = d.CloseFromStopLoss ? "stop loss" : d.CloseTakeProfit ? "take profit" : d.CloseCondition ? "end rule" : "open at the end";
			Console.WriteLine("  in {0,6} at {1,7:F2}  out {2,6} at {3,7:F2}  {4}", d.InTime, d.InPrice, d.OutTime, d.OutPrice, reason);
		}

		foreach (Correlation c in optimizer.Correlations)
			Console.WriteLine("correlation of {0} with balance: {1:F3}", c.Name, c.Value);
	}
}
