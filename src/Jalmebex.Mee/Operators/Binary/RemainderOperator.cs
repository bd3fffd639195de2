/*
 * Computes a floored remainder of two numbers as decimals. The result type is decimal when both
 * sides are decimal or object.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class RemainderOperator : AbstractBinOperator
    {
        public RemainderOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                var decimalLeft = MeeNumberService.ToDecimal(left);
                var decimalRight = MeeNumberService.ToDecimal(right);
                // Flooring the quotient makes the sign follow the divisor. For -7 rem 3:
                // floor(-2.33) = -3, so -7 - 3*(-3) = 2. For 7 rem -3: 7 - (-3)*(-3) = -2. A zero
                // divisor throws DivideByZeroException.
                var value = Math.Floor(decimalLeft / decimalRight);
                return decimalLeft - (decimalRight * value);
            }
            throw new Exception(string.Format("{0} operator can only be applied to {1}", "REMAINDER", "numeric"));
        }

        public override Type Validate(Type typeLeft, Type typeRight)
        {
            if ((typeLeft.Equals(typeof(decimal)) || typeLeft.Equals(typeof(object))) &&
                (typeRight.Equals(typeof(decimal)) || typeRight.Equals(typeof(object))))
                return typeof(decimal);

            return null;
        }
    }
}
