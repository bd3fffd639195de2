/*
 * Base of the binary operators. Validate predicts the result type from the operand types while
 * parsing (null rejects the pair), and Calculate applies the operator to evaluated operands.
 */
using System;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;

namespace Jalmebex.Mee
{
    public abstract class AbstractBinOperator : IMeeOperator
    {
        public string Op { get; }
        public int Precedence { get; }
        public Association Association { get; }

        protected AbstractBinOperator(string op, int precedence, Association assoc)
        {
            Op = op;
            Precedence = precedence;
            Association = assoc;
        }

        public abstract object Calculate(object left, object right, ExpressionContext dc);

        /// <summary>
        /// Returns the result type for these operand types, or null when the operator does not
        /// apply to them.
        /// </summary>
        public abstract Type Validate(Type typeLeft, Type typeRight);
    }
}
