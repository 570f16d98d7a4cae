/*
 * Growable float array whose last element, Current, can be overwritten, so functions can refresh a
 * latest value that is still changing.
 */
using System;

namespace Eltatec.StockOptimizer2 {
	public class Vector {
		private float[] vector;
		public Vector()
			: this(16)
		{}

		private int size = 0;
		private int _arrayshift = 0;

		public Vector(int capa) {
			if (capa < 16)
				capa = 16;
			vector = new float[capa];
		}

		public void Add(float value) {
			if (size == vector.Length) {
				// Doubles when full; Clear keeps the array and only resets the count.
				float[] newVector = new float[vector.Length * 2];
				Array.Copy(vector, 0, newVector, 0, vector.Length);
				vector = newVector;
			}
			vector[size++] = value;
		}

		public void Clear() {
			size = 0;
		}

		public int Capacity {
			get { return vector.Length; }
		}

		public int Size {
			get { return size; }
		}

		public float Current {
			get {
				// With no elements the index is -1 and the access throws.
				return vector[size - 1];
			}
			set {
				vector[size - 1] = value;
			}
		}

		public float this[int index] {
			get { return vector[index]; }
			set { vector[index] = value; }
		}

		public int ArrayShift {
			get { return _arrayshift; }
			set { _arrayshift = value; }
		}

	}
}
