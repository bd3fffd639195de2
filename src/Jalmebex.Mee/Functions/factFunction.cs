/*
 * Returns the factorial of the argument as a decimal. decimal.ToInt32 first drops any fraction, so
 * fact(5.9) is fact(5) = 120.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class factFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("fact", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return CalculateFactorial(decimal.ToInt32(MeeNumberService.ToDecimal(args["1"])));
        }

        private decimal CalculateFactorial(int n)
        {
            // A negative input returns 0 rather than an error.
            if (n<0)
            {
                return 0;
            }
            else if (n < 2)
            {
                return 1;
            }
            // Recurses once per step down to 1. 27! still fits in decimal, but 28! exceeds its
            // range and the multiplication throws OverflowException.
            return n * CalculateFactorial(n - 1);
        }
    }
}
