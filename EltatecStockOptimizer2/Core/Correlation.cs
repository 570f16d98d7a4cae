using System;

namespace Eltatec.StockOptimizer2.Core {
    /// <summary>
    /// Pearson correlation between a variable's values and the balances they gave, kept as running
    /// means and sums of deviations so that a constant side stays exactly 0.
    /// </summary>
    public class Correlation {
        public Correlation(string name) {
            this.name = name;
        }

        public void Correlate(int value, float balance) {
            count++;
            double dx = value - meanX;
            double dy = balance - meanY;
            meanX += dx / count;
            meanY += dy / count;
            sumXX += dx * (value - meanX);
            sumYY += dy * (balance - meanY);
            sumXY += dx * (balance - meanY);
        }

        public string Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// 0 while undefined: fewer than two pairs, or one side never varied.
        /// </summary>
        public float Value {
            get {
                if (count < 2 || sumXX == 0 || sumYY == 0)
                    return 0;

                return (float) (sumXY / Math.Sqrt(sumXX * sumYY));
            }
        }

        private string name;
        private int count = 0;
        private double meanX = 0;
        private double meanY = 0;
        private double sumXX = 0;
        private double sumYY = 0;
        private double sumXY = 0;
    }
}
