/*
 * Computes a floored remainder of two numbers, so the result takes the sign of the divisor.
 * Execute converts both arguments to decimal and passes them to Mod.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class modFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("mod", new Type[] { typeof(decimal), typeof(decimal) }, typeof(decimal), 2));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return Mod(MeeNumberService.ToDecimal(args["1"]), MeeNumberService.ToDecimal(args["2"]));
        }
        public decimal Mod(object left, object right)
        {
            // Execute always passes values from ToDecimal, so its calls satisfy this check.
            if (left is decimal && right is decimal)
            {
                // c mod a = c - (a * floor(c / a))
                decimal c = decimal.Parse(left.ToString());
                // Each value makes a round trip through ToString and decimal.Parse under the
                // current culture before the arithmetic.
                decimal a = decimal.Parse(right.ToString());
                // Flooring gives the remainder the divisor's sign. For -7 mod 3, floor(-2.33) =
                // -3, so -7 - 3 * -3 = 2. For 7 mod -3 the result is -2. A zero divisor throws
                // DivideByZeroException.
                decimal r = Math.Floor(c / a);
                return c - (a * r);
            }
            else
            {
                throw new Exception("Remainder operator can be only apply for integer/long");
            }
        }
    }
}
