/*
 * One price bar as public fields; the constructor takes open, low, high and close, then time and
 * volume.
 */
namespace Eltatec.StockOptimizer2 {
	public struct Bar {
		public long time;
		public float open;
		public float low;
		public float high;
		public float close;
		public int volume;

		public Bar(
			float Open,
			float Low,
			float High,
			float Close,
			long Time,
			int Volume)
		{
			open = Open;
			low = Low;
			high = High;
			close = Close;
			time = Time;
			volume = Volume;
		}
	}
}
