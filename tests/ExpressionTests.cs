/*
 * Checks Expression and VmEvaluator together through Run. It covers rules that call indicators
 * over bars, null results that spread when there are too few bars, precedence and int or float
 * results of plain arithmetic, and the exceptions raised for unknown names and bad syntax.
 */
using System;
using Eltatec.StockOptimizer2.Vm;
using Eltatec.StockOptimizer2.Vm.Compiler;
using Xunit;

namespace Eltatec.StockOptimizer2.Tests {
	public class ExpressionTests {
		/// <summary>
		/// Compiles the text and evaluates it at once against the same analyzer.
		/// </summary>
		static object Run(string expr, Analyzer analyzer) {
			return VmEvaluator.Evaluate(Expression.Compile(expr, analyzer), analyzer);
		}

		[Fact]
		public void RuleOverBarsWithRegisteredIndicator() {
			Analyzer analyzer = Helpers.Analyzer(10, 11, 15);
			// ma(3) of 10, 11, 15 is 12; the last close 15 is above it.
			Assert.Equal(true, Run("close(1) > ma(3, 0, close(1))", analyzer));
			// A Vector operand counts as its last value, so the difference is a float: 15 - 12 =
			// 3.
			Assert.Equal(3f, Run("close(1) - ma(3, 0, close(1))", analyzer));
			Assert.Equal(12f, Run("ma(3, 0, close(1))", analyzer));
			// The int 2 reaches smul, and the last close doubles to 30.
			Assert.Equal(30f, Run("smul(close(1), 2)", analyzer));

			// After a 9 arrives, the last close is below the average of the last three closes, so
			// the rule is false.
			analyzer.Add(240, 9, 1);
			Assert.Equal(false, Run("close(1) > ma(3, 0, close(1))", analyzer));
		}

		[Fact]
		public void TooFewBarsGiveNullThroughEveryOperator() {
			Analyzer analyzer = Helpers.Analyzer(10, 11);
			// ma over 3 bars needs three bars, so with two it gives null. The null then spreads
			// through comparisons, through || even beside a true side, and through negation,
			// multiplication and calls.
			Assert.Null(Run("ma(3, 0, close(1))", analyzer));
			Assert.Null(Run("close(1) > ma(3, 0, close(1)) || 1 < 2", analyzer));
			Assert.Null(Run("-ma(3, 0, close(1)) * 2", analyzer));
			Assert.Null(Run("abs(ma(3, 0, close(1)))", analyzer));
			// An analyzer with no bars gives null for close.
			Assert.Null(Run("close(1)", new Analyzer()));
		}

		[Fact]
		public void PrecedenceAndNumberTypes() {
			// Integer literals keep int results, so 7 / 2 truncates to 3, while a float literal
			// gives 3.5.
			Assert.Equal(7, Run("1 + 2 * 3", null));
			Assert.Equal(9, Run(" ( 1+2 ) *3 ", null));
			Assert.Equal(-1, Run("-2 + 1", null));
			Assert.Equal(3, Run("7 / 2", null));
			Assert.Equal(3.5f, Run("7.0 / 2", null));
			Assert.Equal(-1.5f, Run("-3.5 + 2", null));
			Assert.Equal(1, Run("10 - 4 - 5", null));
			// && binds tighter than ||, so (1 < 2 && 3 >= 3) || 1 == 2 is true.
			Assert.Equal(true, Run("1 < 2 && 3 >= 3 || 1 == 2", null));
			Assert.Equal(false, Run("!(1 <= 2) || 2 != 2", null));
			Assert.Equal(true, Run("1 > 2 && 1 > 2 || 2 > 1", null));
		}

		[Fact]
		public void UnknownFunctionAndSyntaxErrorsThrow() {
			Analyzer analyzer = Helpers.Analyzer(10, 11, 15);
			// An unknown name, or any name when there is no analyzer, throws ArgumentException
			// naming it.
			Assert.Contains("nosuch", Assert.Throws<ArgumentException>(() => Expression.Compile("nosuch(1) > 2", analyzer)).Message);
			Assert.Contains("close", Assert.Throws<ArgumentException>(() => Expression.Compile("close(1)", null)).Message);
			// '$' sits at position 11 and cannot start an operand.
			Assert.Contains("position 11", Assert.Throws<FormatException>(() => Expression.Compile("close(1) > $sl", analyzer)).Message);
			// A known name without parentheses fails at the missing "(".
			Assert.Throws<FormatException>(() => Expression.Compile("close > 1", analyzer));
			// An unclosed parenthesis, two operands in a row and empty text each fail with
			// FormatException.
			Assert.Throws<FormatException>(() => Expression.Compile("(1 + 2", null));
			Assert.Throws<FormatException>(() => Expression.Compile("1 2", null));
			Assert.Throws<FormatException>(() => Expression.Compile("", null));
		}
	}
}
