/*
 * Class attribute that gives a function its registry name and records a list of argument types.
 * Analyzer.Register reads Name, lowercases it, and falls back to the class name when the attribute
 * is absent.
 */
using System;

namespace Eltatec.StockOptimizer2 {
	[AttributeUsage(AttributeTargets.Class)]
	public class FunctionAttribute : Attribute {
		private String name;
		private Type[] types;

		/// <summary>
		/// Array-typed attribute parameters are not CLS-compliant, hence the marking. The fixed
		/// overloads below cover one to eight types without it, and an attribute given only a name
		/// binds here with an empty array.
		/// </summary>
		[CLSCompliant(false)]
		public FunctionAttribute(String name, params Type[] types) {
			this.name = name;
			this.types = types;
		}

		public FunctionAttribute(String name, Type type1)
		: this(name, new Type[] {type1}) {}

		public FunctionAttribute(String name, Type type1, Type type2)
		: this(name, new Type[] {type1, type2}) {}

		public FunctionAttribute(String name, Type type1, Type type2, Type type3)
		: this(name, new Type[] {type1, type2, type3}) {}

		public FunctionAttribute(String name, Type type1, Type type2, Type type3, Type type4)
		: this(name, new Type[] {type1, type2, type3, type4}) {}

		public FunctionAttribute(String name, Type type1, Type type2, Type type3, Type type4, Type type5)
		: this(name, new Type[] {type1, type2, type3, type4, type5}) {}

		public FunctionAttribute(String name, Type type1, Type type2, Type type3, Type type4, Type type5, Type type6)
		: this(name, new Type[] {type1, type2, type3, type4, type5, type6}) {}
		
		public FunctionAttribute(String name, Type type1, Type type2, Type type3, Type type4, Type type5, Type type6, Type type7)
		: this(name, new Type[] {type1, type2, type3, type4, type5, type6, type7}) {}

		public FunctionAttribute(String name, Type type1, Type type2, Type type3, Type type4, Type type5, Type type6, Type type7, Type type8)
		: this(name, new Type[] {type1, type2, type3, type4, type5, type6, type7, type8}) {}

		
		public String Name {
			get { return name; }
		}

		public Type[] Types {
			get { return types; }
		}
	}
}
