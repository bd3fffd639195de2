/*
 * Decides whether the left operand is greater than or equal to the right, for numbers, booleans,
 * strings, time spans and dates. Validate works on static types, where object stands for a type
 * known only at evaluation. Calculate then dispatches on the runtime values and throws when no
 * case matches.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class GeOperator : AbstractBinOperator
    {
        public GeOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            // Null equals only null: both null gives true, and exactly one null gives false,
            // before any type check.
            if (left is null || right is null)
            {
                if (left is null && right is null) return true;
                return false;
            }
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                decimal decimalLeft = MeeNumberService.ToDecimal(left);
                decimal decimalRight = MeeNumberService.ToDecimal(right);

                // Both numbers pass through MeeNumberService.Round with the same context dc, so
                // the comparison is judged on the rounded values rather than the raw ones.
                return MeeNumberService.Round(decimalLeft, dc) >= MeeNumberService.Round(decimalRight, dc);
            }

            // Treats true as greater than false, so the result is false only for false >= true.
            if (left is bool && right is bool)
                return ((bool)left) == true || ((bool)right) == false;

            // String.CompareTo orders by the current culture, so the result can depend on the
            // culture.
            if (left is string && right is string)
                return left.ToString().CompareTo(right.ToString()) >= 0;

            if (left is TimeSpan && right is TimeSpan)
                return (TimeSpan)left >= (TimeSpan)right;

            if (left is DateTime && right is DateTime)
                return (DateTime)left >= (DateTime)right;

            throw new Exception(string.Format("{0} operator can only be applied to {1}", "Comparison", "Integer, Boolean, Datetime"));
        }

        /// <summary>
        /// Returns bool when both sides are the same supported type, or object, and null to reject
        /// the pair. For example, (object, string) passes but (decimal, string) gives null.
        /// </summary>
        public override Type Validate(Type typeLeft, Type typeRight)
        {
            if (((typeLeft.Equals(typeof(decimal)) || typeLeft.Equals(typeof(object))) &&
                            (typeRight.Equals(typeof(decimal)) || typeRight.Equals(typeof(object)))) ||
                            (((typeLeft.Equals(typeof(bool)) || typeLeft.Equals(typeof(object))) &&
                            (typeRight.Equals(typeof(bool)) || typeRight.Equals(typeof(object)))) ||
                            (((typeLeft.Equals(typeof(string)) || typeLeft.Equals(typeof(object))) &&
                            (typeRight.Equals(typeof(string)) || typeRight.Equals(typeof(object)))) ||
                            (((typeLeft.Equals(typeof(TimeSpan)) || typeLeft.Equals(typeof(object))) &&
                            (typeRight.Equals(typeof(TimeSpan)) || typeRight.Equals(typeof(object)))) ||
                            ((typeLeft.Equals(typeof(DateTime)) || typeLeft.Equals(typeof(object))) &&
                            (typeRight.Equals(typeof(DateTime)) || typeRight.Equals(typeof(object))))))))
                return typeof(bool);

            return null;
        }
    }
}
