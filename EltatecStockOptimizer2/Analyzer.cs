/*
 * Holds a growing series of bars and evaluates registered functions over it, memoizing one result
 * per function and argument list. Each function is stored under a lowercase name and has its own
 * cache of Result entries. Compute finds or creates the entry. When the entry is new or stale,
 * Compute passes its previous vector back so the function can extend it instead of rebuilding it.
 * Adding bars marks every cached entry stale but keeps its vector, so the next Compute updates it
 * incrementally.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;

using Eltatec.StockOptimizer2.Kernel;

namespace Eltatec.StockOptimizer2 {

	public class Analyzer {
		BarVector vector;
		/// <summary>
		/// Flat copy of every Result in every function's cache, rebuilt whenever Compute adds a new
		/// entry, so that adding bars can mark them all stale in one pass.
		/// </summary>
		Result[] cache = new Result[0];

		IDictionary toolbox = new HybridDictionary();

		public Analyzer()
			: this(16)
		{
		}

		public Analyzer(int capacity) {
			vector = new BarVector(capacity);
			Register(new Add());
			Register(new Subtract());
			Register(new Multiply());
			Register(new ScalarMultiply());
			Register(new Divide());
			Register(new Absolute());
			Register(new Open(vector));
			Register(new Low(vector));
			Register(new High(vector));
			Register(new Close(vector));
			Register(new Volume(vector));
			Register(new Median());
			Register(new Typical());
			Register(new Weighted());
		}
		
		public void Clear() {
			vector.Clear();
			cache = new Result[0];
			// Emptying each function's cache drops the stored vectors, so later Compute calls
			// start from nothing rather than extending results built on the old bars.
			foreach (Function function in toolbox.Values) {
				function.Cache.Clear();
			}
		}

		private void ResetCache() {
			foreach (Result result in cache) {
				result.Computed = false;
			}
		}

		public void Add(Bar bar) {
			vector.Add(bar);
			
			ResetCache();
		}
		
		public void Add(Bar[] bars) {
			foreach (Bar bar in bars)
				vector.Add(bar);
			ResetCache();
		}

		public BarVector BarVector {
			get { return vector; }
		}
		
		public void Add(long time,
					    float open,
		   			    float low,
						float high,
						float close,
						int volume)
		{
			vector.Add(time, open, low, high, close, volume);
			ResetCache();
		}


		public void Add(long time, float price, int volume) {
			vector.Add(time, price, volume);
			ResetCache();
		}

		public void Register(Function function) {
			if (function == null)
				throw new ArgumentNullException("function");

			// Each registration gets a fresh cache, and a function registered under an already
			// used lowercased name replaces the earlier one.
			function.Cache = new Hashtable();
			Type type = function.GetType();
			FunctionAttribute fa = Attribute.GetCustomAttribute(type, typeof(FunctionAttribute)) as FunctionAttribute;
			if (fa != null) {
				toolbox[fa.Name.ToLower()] = function;
				
			}
			else {
				toolbox[type.Name.ToLower()] = function;
				
			}
		}

		public Vector Compute(Function function, params object[] parameters) {
			// Any null argument, such as the null a function returns when it has no data, makes
			// the call yield null, so emptiness passes through chained functions.
			foreach (object obj in parameters) {
				if (obj == null)
					return null;
			}
				

			// Keys compare argument by argument with Equals. Boxed ints match by value, while
			// Vector instances, which don't override Equals, match only when they are the same
			// object.
			Analyzer.Result key = new Result(parameters);
			Result result = function.Cache[key] as Result;
			if (result == null) {
				result = key;
				function.Cache.Add(result, result);
				ArrayList al = new ArrayList();
				foreach (Function f in toolbox.Values) {
					al.AddRange(f.Cache.Values);
				}
				cache = (Result[])al.ToArray(typeof(Result));

			} else if (result.Computed)
				return result.Vector;

			result.Vector = function.Compute(this, parameters, result.Vector);
			result.Computed = true;

			return result.Vector;
		}

		public Vector Compute(String function, params object[] parameters) {
			return Compute(this[function], parameters);
		}

		public Function this[String function] {
			get { return toolbox[function.ToLower()] as Function; }
		}

		public float Close {
			get {
				// Reads the latest bar; with no bars the index is -1 and the array access throws.
				return vector.Current.close;
			}
		}

		public float High {
			get {
				return vector.Current.high;
			}
		}

		public float Low {
			get {
				return vector.Current.low;
			}
		}

		public float Open {
			get {
				return vector.Current.open;
			}
		}

		public long Time {
			get {
				return vector.Current.time;
			}
		}


		#region INNER CLASS

		private class Result {
			object[] key;
			Vector vector = null;
			bool computed = false;

			public Result(object[] key) {
				this.key = key;
			}

			public override int GetHashCode() {
				int code = 0;
				foreach (object o in key) {
					code = (code << 8) ^ o.GetHashCode();
				}
				return code;
			}

			public override bool Equals(object obj) {
				if (obj == this)
					return true;
				Analyzer.Result result = obj as Analyzer.Result;
				for (int i = 0; i < key.Length; i++) {
					if (!key[i].Equals(result.key[i]))
						return false;
				}
				return true;
			}

			public bool Computed {
				get { return computed; }
				set { computed = value; }
			}

			public Vector Vector {
				get { return vector; }
				set { vector = value; }
			}
		}
		#endregion
	}
}
