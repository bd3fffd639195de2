/*
 * Raises the left number to the power of the right. Validate allows only decimal or object on each
 * side and yields decimal.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class PowerOperator : AbstractBinOperator
    {
        public PowerOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                // The power is computed in double and converted back, so the result has double
                // precision. A NaN or infinite result, such as (-8)^0.5, makes Convert.ToDecimal
                // throw OverflowException.
                return Convert.ToDecimal(Math.Pow(Convert.ToDouble(left), Convert.ToDouble(right)));
            }

            throw new Exception(string.Format("{0} operator can only be applied to {1}", "POWER", "numeric"));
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
