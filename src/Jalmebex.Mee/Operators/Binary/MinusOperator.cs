/*
 * Subtracts two numbers as decimals, and predicts the result type from the operand types before
 * evaluation.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Operators.Binary
{
    public class MinusOperator : AbstractBinOperator
    {
        public MinusOperator(string op, int precedence, Association assoc)
            : base(op, precedence, assoc)
        {
        }

        public override object Calculate(object left, object right, ExpressionContext dc)
        {
            // Both operands are converted to decimal, so mixed numeric runtime types subtract as
            // decimal. Anything non-numeric throws.
            if (MeeNumberService.IsNumber(left) && MeeNumberService.IsNumber(right))
            {
                var decimalLeft = MeeNumberService.ToDecimal(left);
                var decimalRight = MeeNumberService.ToDecimal(right);
                return decimalLeft - decimalRight;
            }
            throw new Exception(string.Format("{0} operator can only be applied to {1}", "MINUS", "numeric"));
        }

        /// <summary>
        /// When the left side is object, the result type stays object: (object, decimal) gives
        /// object, while (decimal, object) gives decimal. Any other pair, such as one with a
        /// string, gives null.
        /// </summary>
        public override Type Validate(Type typeLeft, Type typeRight)
        {
            if ((typeLeft.Equals(typeof(object)) && typeRight.Equals(typeof(object))) ||
                (typeLeft.Equals(typeof(object)) && typeRight.Equals(typeof(decimal))))
            {
                return typeof(object);
            }
            else if ((typeLeft.Equals(typeof(decimal)) || typeLeft.Equals(typeof(object))) &&
                (typeRight.Equals(typeof(decimal)) || typeRight.Equals(typeof(object))))
                return typeof(decimal);

            return null;
        }
    }
}
