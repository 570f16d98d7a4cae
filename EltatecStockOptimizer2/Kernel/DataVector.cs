/*
 * Vector plus group state: Bar is the next bar to read, Time is the current group's start time,
 * and Volume is a running sum.
 */
namespace Eltatec.StockOptimizer2.Kernel {
	internal class DataVector : Vector {
		int bar;
		long time;
		float volume;

		public DataVector(int capacity)
			:base(capacity)
		{
		}

		public int Bar {
			get { return bar; }
			set { bar = value; }
		}

		public long Time {
			get { return time; }
			set { time = value; }
		}

		public float Volume {
			get { return volume; }
			set { volume = value; }
		}
	}
}
