/*
 * Returns e raised to the argument, computed with Math.Exp in double and converted to decimal.
 * exp(1) is about 2.718281828. Past roughly 66.5 the result exceeds decimal's range and
 * Convert.ToDecimal throws OverflowException.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class expFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("exp", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return Convert.ToDecimal(Math.Exp(decimal.ToDouble(MeeNumberService.ToDecimal(args["1"]))));
        }
    }
}
