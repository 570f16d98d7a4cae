/*
 * Growable array of bars whose last element can still change: the tick overload folds prices into
 * the latest bar until a new minute begins.
 */
using System;

namespace Eltatec.StockOptimizer2 {

	public class BarVector {
		private Bar[] vector;
		public BarVector()
			: this(16)
		{}
		private int size = 0;

		public BarVector(int capa) {
			if (capa < 16)
				capa = 16;
			vector = new Bar[capa];
		}

		public void Clear() {
			size = 0;
		}
		
		public void Add(Bar bar) {
			if (size == vector.Length) {
				// When full, the capacity doubles; Clear only resets the count and keeps the
				// array.
				Bar[] newVector = new Bar[vector.Length * 2];
				Array.Copy(vector, 0, newVector, 0, vector.Length);
				vector = newVector;
			}
			vector[size++] = bar;
		}

		public void Add(long time,
					    float open,
		   			    float low,
						float high,
						float close,
						int volume)
		{
			Bar bar = new Bar();
			bar.time = time;
			bar.open = open;
			bar.low = low;
			bar.high = high;
			bar.close = close;
			bar.volume = volume;
			Add(bar);
		}


		public void Add(long time, float price, int volume) {
			if (size == 0) {
				Add(time, price, price, price, price, volume);
				return;
			}
				
			// Minute buckets come from integer division by 60. Example: a current bar at time 125
			// is in bucket 2. A tick at 170 (bucket 2) merges into that bar, while a tick at 180
			// (bucket 3) opens a new bar with all four prices equal to the tick's price.
			if (time / 60 - Current.time / 60 > 0) {
				Add(time, price, price, price, price, volume);
				return;
			}

			vector[size - 1].time = time;
			vector[size - 1].close = price;

			vector[size - 1].volume += volume;
			
			if (vector[size - 1].low > price)
				vector[size - 1].low = price;
				
			if (vector[size - 1].high < price)
				vector[size - 1].high = price;
		}

		public int Capacity {
			get { return vector.Length; }
		}

		public int Size {
			get { return size; }
		}

		public Bar Current {
			get {
				return vector[size-1];
			}
		}

		public Bar this[int index] {
			get { return vector[index]; }
		}
	}
}
