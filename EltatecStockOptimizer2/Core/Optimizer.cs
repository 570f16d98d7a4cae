/*
 * Searches every combination of a strategy's variable values on a background thread by replaying
 * the bar history once per combination and simulating the given trades. For each combination the
 * strategy is cloned so the variables freeze at their current values. Each trade is then set up
 * against the clone, and TradeManager objects hold per-trade position state while ticks are fed to
 * the shared analyzer. Closed deals go into the clone's journal, clones are kept sorted by
 * balance, and each variable's values are paired with balances in Correlation objects. Start
 * launches the work, Pause and Start suspend and resume it, and results appear in
 * OptimizedStrategies and Correlations once IsCompleted is true.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;

using Eltatec.StockOptimizer2.Vm;
using Eltatec.StockOptimizer2.Vm.Compiler;
using Eltatec.StockOptimizer2.Trades;

namespace Eltatec.StockOptimizer2.Core {
	/// <summary>
	/// Receives the overall percentage of combinations done and the percentage of bars done in the
	/// current run. It is called on the optimizing thread.
	/// </summary>
	public delegate void OptimizerCallback(int completed, int stage);
	
	public class Optimizer {
        /// <summary>
        /// Profit in points is a price difference divided by scale. spread is in points and is
        /// multiplied by scale before it touches prices. interval and delay are in the units of bar
        /// times. Null trades, strategy, functions or bars throw.
        /// </summary>
        public Optimizer(Trade[] trades, TradeStrategy strategy, Function[] functions, Bar[] bars, float scale, float spread, float comission, float longSwap, float shortSwap, long interval, long delay, string[] order, OptimizerCallback callback) {
            if ((trades == null) || (strategy == null) || (functions == null) || (bars == null))            
                throw new ArgumentNullException();

            this.trades = trades; this.strategy = strategy; this.bars = bars;
            
            analyzer = new Analyzer(bars.Length);
            foreach (Function f in functions)
                analyzer.Register(f);

            this.scale = scale; this.spread = spread; this.comission = comission;
            this.longSwap = longSwap; this.shortSwap = shortSwap;
            this.interval = interval;
            this.delay = delay;
            
            // A null order feeds only the close price. Otherwise each name maps to its index in
            // the per-bar price array (open 0, low 1, high 2, close 3), and an unrecognised name
            // leaves 0, the open price.
            if (order == null) this.order = new int[] {3};
            else {            
                this.order = new int[order.Length];
                for (int i = 0; i < order.Length; i++)
                    switch (order[i]) {
                        case "open": this.order[i]=0; break;
                        case "low": this.order[i]=1; break;
                        case "high": this.order[i]=2; break;
                        case "close": this.order[i]=3; break;
                    }
            }

            this.callback = callback;
        }
        
        /// <summary>
        /// The first call starts the worker, and later calls only resume a suspended one. Once a
        /// run has finished, thread is null again, and Start begins a fresh run.
        /// </summary>
        public void Start() {
            if (thread == null) {
                thread = new Thread(new ThreadStart(Optimize));                
                thread.Start();
                return;
            }
            
            if (thread.ThreadState == ThreadState.Suspended)
                thread.Resume();
        }
        
        /// <summary>
        /// Throws when no worker exists; Thread.Suspend stops the worker wherever it is.
        /// </summary>
        public void Pause() {
            if (thread == null)
                throw new InvalidOperationException();

            thread.Suspend();
        }
        
        /// <summary>
        /// Clearing thread makes IsCompleted true at once, before the worker has unwound.
        /// </summary>
        public void Abort() {
            thread.Abort();
            thread = null;
        }

        /// <summary>
        /// The combination count is the product of each variable's ValueCount: a range 1..10 step 3
        /// (4 values) with a two-value list gives 8. Each variable is restarted along the way.
        /// </summary>
        public int ValueCount {
            get {
                int count = 1;
                foreach(TradeVariable v in strategy.Variables) {
                    v.Restart();
                    count *= v.ValueCount;
                }

                return count;
            }
        }
        
        private void Optimize() {            
            try {
                int completed = 0;
                int stageCompleted = 0;

                if (callback != null)
                    callback(completed, stageCompleted);

                // counter is the total number of combinations and serves as the denominator of
                // overall progress. Restarting here also makes the search begin at each variable's
                // first value.
                int counter = 1;
                foreach(TradeVariable v in strategy.Variables) {
                    v.Restart();
                    counter *= v.ValueCount;
                }
                
                // One manager per trade, reused across combinations and reset at the top of each
                // run.
                TradeManager[] managers = new TradeManager[trades.Length];
                for (int i = 0; i < trades.Length; i++)
                    managers[i] = new TradeManager(trades[i]);

                System.Collections.ArrayList strategies = new System.Collections.ArrayList();
                System.Collections.IDictionary correlations = new HybridDictionary();

                TradeStrategy s;
                while (true) {
                    // Cloning freezes the current variable values and gives the clone an empty
                    // journal, so each run's deals and values stay with its own TradeStrategy.
                    s = (TradeStrategy) strategy.Clone();                    

                    foreach (TradeManager m in managers) {
                        // Setup substitutes the clone's values into the trade's expressions, so it
                        // must precede any Start or End call for this run.
                        m.Trade.Setup(s, analyzer);
                        m.CanTrade = false;
                        m.Deal = null;
                        m.StartTime = 0;
                    }

                    analyzer.Clear();
                    // prev holds the bar time of the last opened deal. Starting at -interval lets
                    // any bar at time 0 or later pass the spacing check before the first deal.
                    long prev = - interval;
                    for (int i = 0; i < bars.Length; i++) {
                        if (callback != null) {
                            // Stage progress is an integer bar percentage, and the callback fires
                            // only when it changes.
                            int progress = i * 100 / bars.Length;
                            if (stageCompleted != progress) {
                                stageCompleted = progress;
                                callback(completed * 100 / counter, stageCompleted);
                            }
                        }

                        analyzer.Add(bars[i]);

                        float[] prices = new float[] {
                            bars[i].open,
                            bars[i].low,
                            bars[i].high,
                            bars[i].close,
                        };

                        // Each bar is replayed as one tick per entry of order: the default {3}
                        // gives one close tick per bar.
                        foreach (int j in order) {
                            analyzer.Add(bars[i].time, prices[j], 0);
                            foreach (TradeManager m in managers) {
                                if (m.Deal == null) {
                                    // A start is considered only when none is pending and at least
                                    // interval has passed since the previous deal opened. The
                                    // entry is then due delay later, so with delay 0 it opens on
                                    // this same tick. A Time + delay of 0 counts as no pending
                                    // start.
                                    if ( (m.StartTime == 0) && (( bars[i].time - prev ) >= interval ) && m.Start(analyzer) ) 
                                        m.StartTime = analyzer.Time + delay;
                                    
                                    // A deal only opens once a pending start exists, at the first
                                    // tick at or after StartTime and at that tick's price.
                                    if ((m.StartTime != 0) && (analyzer.Time >= m.StartTime)) {
                                        // Trailing is reset and the stop distance begins at the
                                        // trade's SL for every new deal.
                                        m.TrallingEnable = false;                                        
                                        m.StopLoss = m.Trade.SL;                                        

                                        // A long is bought at Close plus the spread in price
                                        // units: close 1.2000, spread 2 and scale 0.0001 give
                                        // 1.2002. A short enters at Close.
                                        if (m.Trade.Type == TradeType.Long)                                            
                                            m.Deal = new TradeDeal(m.Trade.Type, analyzer.Time, analyzer.Close + spread * scale);
                                        else 
                                            m.Deal = new TradeDeal(m.Trade.Type, analyzer.Time, analyzer.Close);

                                        // prev is shared by all managers, so the spacing applies
                                        // to the next start of any trade.
                                        prev = bars[i].time;
                                        m.StartTime = 0;
                                    }
                                } else {
                                    float f;
                                    if (m.Deal.Type == TradeType.Long) {
                                        // f is the open profit in points after commission and
                                        // swap: in at 1.2002, close 1.2010, scale 0.0001 and
                                        // commission 1 give 8 − 1 = 7 points before swap.
                                        f = (1f / scale * (analyzer.Close - m.Deal.InPrice)) - comission - m.Deal.Swap;
                                        m.RecalculDrawDown(analyzer.Low, spread * scale);
                                        m.RecalculDrawUp(analyzer.High, spread * scale);                                
                                    } else {
                                        // A short must buy back at Close plus the spread, so the
                                        // spread is charged here instead of at entry.
                                        f = (1f / scale * (m.Deal.InPrice - analyzer.Close - spread*scale)) - comission - m.Deal.Swap;
                                        m.RecalculDrawDown(analyzer.High, spread * scale);
                                        m.RecalculDrawUp(analyzer.Low, spread * scale);
                                    }
                                    // Trailing uses this tick's f and may move StopLoss before the
                                    // stop checks below.
                                    m.RecalculateTralling(analyzer.Close, spread, f);
                                      
                                    

                                    //swap
                                    if ( i != 0 && j == order[0] ) {
                                        //проверяем, прошел ли день
                                        long days = bars[i].time / 86400 - bars[i-1].time / 86400;
                                        // Swap is charged at the first order tick of a bar, by the
                                        // number of 86400-unit boundaries crossed since the
                                        // previous bar. Because Swap is subtracted from f, a
                                        // longSwap of -0.5 over two days adds 1.0 to Swap and
                                        // lowers f by 1 from the next tick.
                                        if ( days > 0 )
                                            m.Deal.Swap += (-1) * (m.Trade.Type == TradeType.Long ? longSwap : shortSwap) * days;
                                    }
                                    //end swap
                                    
                                    bool end = m.End(analyzer);
                                        
                                    // The End condition takes precedence: the deal is marked as
                                    // closed by condition and the stop checks below are skipped.
                                    if (end) {
                                        m.Deal.CloseCondition = true;
                                        m.Deal.ChangeTrailingStop = false;
                                    }

                                    if (!end) {
                                        // Stops apply only when at least one of SL, TP, TS or
                                        // MaxTime is set.
                                        if ((m.Trade.SL != 0) || (m.Trade.TP != 0) || (m.Trade.TS != 0) || (m.Trade.MaxTime != 0)) {
                                            // The loss check fires when -Math.Round(f) reaches
                                            // StopLoss, so StopLoss 30 with f = -30.4 closes.
                                            // TrallingEnable keeps the check active when a
                                            // trailing stop has set StopLoss to exactly 0.
                                            end = (((m.StopLoss != 0) || m.TrallingEnable) && (- Math.Round(f) >= m.StopLoss)) ||
                                                ((m.Trade.TP!=0) && (Math.Round(f) >= m.Trade.TP)) ||
                                                ((m.Trade.MaxTime != 0) && ((analyzer.Time - m.Deal.InTime) >= m.Trade.MaxTime));

                                            if (end) {
                                                // Take profit is tested first. Any other stop exit,
                                                // including MaxTime, is flagged CloseFromStopLoss
                                                // unless the trailing stop has moved.
                                                if ((m.Trade.TP!=0) && (Math.Round(f) >= m.Trade.TP)) {
                                                    m.Deal.CloseTakeProfit = true;
                                                    m.Deal.ChangeTrailingStop = false;
                                                } else {
                                                    if (!m.Deal.ChangeTrailingStop)
                                                        m.Deal.CloseFromStopLoss = true;
                                                }
                                            }
                                        }                                        
                                    }

                                    if (end) {
                                        m.Deal.OutTime = analyzer.Time;
                                        // The close price is folded into the drawdown before the
                                        // exit price is set. A short exits at the ask, Close plus
                                        // the spread in price units.
                                        m.RecalculDrawDown(analyzer.Close, spread * scale);
                                        if (m.Trade.Type == TradeType.Long) {
                                            m.Deal.OutPrice = analyzer.Close;
                                        } else {
                                            m.Deal.OutPrice = analyzer.Close + spread * scale;
                                        }

                                        // Deals still open after the last bar never reach the
                                        // journal, because the next run resets Deal.
                                        s.Journal.Add(m.Deal);
                                        m.Deal = null;
                                        // As in TradeManager.Start, the manager re-arms only after
                                        // seeing Start false with End defined, so a new deal needs
                                        // the start condition to turn false and then true again.
                                        m.CanTrade = m.Trade.Start(analyzer) == TradeBoolean.False && m.Trade.End(analyzer) != TradeBoolean.Undefined;
                                    }
                                }
                            }
                            analyzer.Add(bars[i].time, bars[i].close, 0);
                        }	    
                    }

                    // strategies stays in descending TotalBalance order by the default report. s
                    // goes before the first entry whose balance is not greater, so ties put the
                    // newer run first.
                    if (strategies.Count == 0)
                        strategies.Add(s);
                    else {
                        bool inserted = false;
                        for (int i = 0; i < strategies.Count; i++) {
                            if (((TradeStrategy) strategies[i]).Journal.GetReport().TotalBalance <= s.Journal.GetReport().TotalBalance) {
                                strategies.Insert(i, s);
                                inserted = true;
                                break;
                            }
                        }
                        if (!inserted)
                            strategies.Add(s);
                    }

                    foreach (TradeVariable v in s.Variables) {
                        if (!correlations.Contains(v.Name))                        
                            correlations[v.Name] = new Correlation(v.Name);

                        Correlation cor = (Correlation) correlations[v.Name];
                        // Correlation receives the variable's value with the balance from a report
                        // using scale 1 and this optimizer's spread and commission, unlike the
                        // ranking report.
                        cor.Correlate(v.Value, s.Journal.GetReport(1f, spread, comission).TotalBalance);
                    }

                    // With no variables there is exactly one combination, so results are published
                    // after a single run.
                    if (strategy.Variables.Length == 0) {
                        optimizedStrategies = (TradeStrategy[]) strategies.ToArray(typeof(TradeStrategy));
                        this.correlations = (Correlation[]) (new System.Collections.ArrayList(correlations.Values)).ToArray(typeof(Correlation));
                        this.thread = null;   
                        
                        if (callback != null)
                            callback(100, 100);

                        return;
                    }

                    // Variable 0 moves fastest, and when it runs out it is restarted and the next
                    // variable advances. With A={1,2} and B={5,6} the runs are (1,5), (2,5),
                    // (1,6), (2,6), and the search ends when the last variable runs out.
                    int index = 0;
                    while(!strategy.Variables[index].NextValue()) {
                        if (++index >= strategy.Variables.Length) {
                            optimizedStrategies = (TradeStrategy[]) strategies.ToArray(typeof(TradeStrategy));
                            this.correlations = (Correlation[]) (new System.Collections.ArrayList(correlations.Values)).ToArray(typeof(Correlation));
                            this.thread = null;  
                            
                            if (callback != null)
                                callback(100, 100);

                            return;
                        }

                        strategy.Variables[index-1].Restart();
                    }
                    
                    // completed counts finished combinations and is sent as a percentage with
                    // stage 0.
                    if (callback != null)
                        callback((++completed) * 100 / counter, 0);
                }    
            } catch {
                // Any exception, including ThreadAbortException, leaves no results but still
                // reports 100%, and IsCompleted becomes true.
                optimizedStrategies = null;
                this.thread = null;
                if (callback != null)
                    callback(100, 100);
            }
        }

        /// <summary>
        /// Null until a run finishes, and after a failed or aborted run. Ordered from the highest
        /// balance.
        /// </summary>
        public TradeStrategy[] OptimizedStrategies {
            get {
                return optimizedStrategies;
            }
        }
        
        public Correlation[] Correlations {
            get {
                return correlations;
            }
        }
        
        /// <summary>
        /// Also true before Start is called and after Abort.
        /// </summary>
        public bool IsCompleted { 
            get {
                return (thread == null);
            }
        }

        private Analyzer analyzer;
        private Trade[] trades;
        private TradeStrategy strategy;
        private TradeStrategy[] optimizedStrategies = null;
        private Correlation[] correlations;
        
        private Bar[] bars;
        private float scale;
        private float spread;
        private float comission;
        private float longSwap;
        private float shortSwap;
        private long interval;
        private long delay;
        private int[] order;

        private Thread thread = null;

        private OptimizerCallback callback;
    }
}
