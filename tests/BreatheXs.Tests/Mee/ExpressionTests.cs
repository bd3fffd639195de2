/*
 * Evaluates formula strings with variables bound to them, as alarm formulas and value scaling use
 * them. Bound builds an Expression, binds each name and value pair, and leaves the evaluation to
 * each test. The tests cover comparison, numeric strings, operator precedence, functions, and
 * formulas that fail with FormatException.
 */
using Jalmebex.Mee;

namespace BreatheXs.Tests.Mee
{
    public class ExpressionTests
    {
        private static Expression Bound(string formula, params (string Name, object Value)[] vars)
        {
            var expression = new Expression(formula);
            foreach (var (name, value) in vars)
                expression.Bind(name, value);
            return expression;
        }

        [Theory]
        [InlineData(12.5, true)]
        [InlineData(9.5, false)]
        public void AlarmFormulaComparesReadingWithSetpoint(double x, bool expected)
        {
            Assert.Equal(expected, Bound("x >= setpoint", ("x", x), ("setpoint", 10.0)).Eval<bool>());
        }

        [Fact]
        public void DividesNumericStringBoundToX()
        {
            // The bound string "12.5" is used as a number: 12.5 / 10 = 1.25.
            Assert.Equal(1.25, Bound("x/10", ("x", "12.5")).Eval<double>());
        }

        [Fact]
        public void CombinesTwoVariablesWithPrecedence()
        {
            // Multiplication binds first: 1.5 × 2 + 2 = 5.
            Assert.Equal(5.0, Bound("a*2 + b", ("a", 1.5f), ("b", 2f)).Eval<double>());
        }

        [Fact]
        public void CallsAbs()
        {
            Assert.Equal(2.5, Bound("abs(x - 5)", ("x", 2.5)).Eval<double>());
        }

        [Fact]
        public void SpreadsheetFunctionsGiveTheirValues()
        {
            // fact(21) is larger than a 64-bit unsigned integer can hold, so it is read as a
            // decimal.
            Assert.Equal(51090942171709440000m, Bound("fact(21)").Eval<decimal>());
            Assert.Equal(2m, Bound("int(2.7)").Eval<decimal>());
            Assert.True(Bound("isnumber(x)", ("x", "12")).Eval<bool>());
            Assert.False(Bound("isnumber(x)", ("x", "1.2.3")).Eval<bool>());
            // lpad repeats 'xy' on the left until the text is five characters long: "xyx" + "42".
            Assert.Equal("xyx42", Bound("lpad(x, 5, 'xy')", ("x", "42")).Eval<string>());
        }

        [Theory]
        [InlineData("x >=")]
        [InlineData("(1+2")]
        [InlineData("nosuch(1)")]
        public void MalformedFormulaThrows(string formula)
        {
            Assert.Throws<FormatException>(() => Bound(formula, ("x", 1.0)).Eval());
        }
    }
}
