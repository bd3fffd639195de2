/*
 * Divides the left number by the right as decimals. Validate gives decimal when each side is
 * decimal or object (a type not yet known), and null otherwise.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class DivOperator : AbstractBinOperator
    {
        public DivOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        /// <summary>
        /// Both operands are converted to decimal before dividing. A zero divisor throws
        /// DivideByZeroException, and a non-numeric operand throws below.
        /// </summary>
        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                decimal decimalLeft = MeeNumberService.ToDecimal(left);
                decimal decimalRight = MeeNumberService.ToDecimal(right);

                return decimalLeft / decimalRight;
            }

            throw new Exception(string.Format("{0} operator can only be applied to {1}", "DIV", "numeric"));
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
