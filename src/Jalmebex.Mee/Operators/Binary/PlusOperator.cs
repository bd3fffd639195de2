/*
 * Adds two numbers, or joins them as text when either operand is a string. Validate predicts the
 * result type in the same priority, numeric pairs before string concatenation.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class PlusOperator : AbstractBinOperator
    {
        public PlusOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            // Numbers take precedence: a string branch is tried only when the two sides are not
            // both numeric.
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                decimal decimalLeft = MeeNumberService.ToDecimal(left);
                decimal decimalRight = MeeNumberService.ToDecimal(right);

                return decimalLeft + decimalRight;
            }
            else if (left is string || right is string)//Concant operator
            {
                // Decimal operands are rounded under dc before being turned into text, so the
                // joined string shows the rounded figure, not the raw one.
                if (left is decimal)
                {
                    left = MeeNumberService.Round(left, dc);
                }

                if (right is decimal)
                {
                    right = MeeNumberService.Round(right, dc);
                }
                return left.ToString() + right.ToString();
            }

            throw new Exception(string.Format("{0} operator can only be applied to {1}", "PLUS", "numeric, string, date"));
        }

        public override Type Validate(Type typeLeft, Type typeRight)
        {
            // A left side of object keeps the result object, which leaves room for a runtime
            // string. (decimal, object) gives decimal instead.
            if ((typeLeft.Equals(typeof(object)) && typeRight.Equals(typeof(object))) ||
                (typeLeft.Equals(typeof(object)) && typeRight.Equals(typeof(decimal))))
            {
                return typeof(object);
            }
            else if ((typeLeft.Equals(typeof(decimal)) || typeLeft.Equals(typeof(object))) &&
                (typeRight.Equals(typeof(decimal)) || typeRight.Equals(typeof(object))))
            {
                return typeof(decimal);
            }
            else if (typeLeft.Equals(typeof(string)) || typeRight.Equals(typeof(string)))//Concant operator
                return typeof(string);

            return null;
        }
    }
}
