/*
 * Decides whether the left operand is strictly less than the right, for numbers and strings only.
 * Validate accepts just those pairs, with object standing for a type known only at evaluation, and
 * Calculate throws for any other runtime pair.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class LtOperator : AbstractBinOperator
    {
        public LtOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            // Any null operand gives false, including null < null.
            if (left is null || right is null)
            {
                return false;
            }
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                decimal decimalLeft = MeeNumberService.ToDecimal(left);
                decimal decimalRight = MeeNumberService.ToDecimal(right);

                // Both sides are rounded with the same context dc first, so the comparison is made
                // on the rounded values.
                return MeeNumberService.Round(decimalLeft, dc) < MeeNumberService.Round(decimalRight, dc);
            }

            if (left is string && right is string)
                return left.ToString().CompareTo(right.ToString()) < 0;

            throw new Exception(string.Format("{0} operator can only be applied to {1}", "Comparison", "Integer, Boolean, Datetime"));
        }

        public override Type Validate(Type typeLeft, Type typeRight)
        {
            if (((typeLeft.Equals(typeof(decimal)) || typeLeft.Equals(typeof(object))) &&
                (typeRight.Equals(typeof(decimal)) || typeRight.Equals(typeof(object)))) ||
                ((typeLeft.Equals(typeof(string)) || typeLeft.Equals(typeof(object))) &&
                (typeRight.Equals(typeof(string)) || typeRight.Equals(typeof(object)))))
                return typeof(bool);

            return null;
        }
    }
}
