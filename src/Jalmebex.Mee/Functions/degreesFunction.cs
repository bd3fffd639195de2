/*
 * Converts radians to degrees by multiplying by 180 / pi. That factor is computed in double and
 * cast once to decimal, so degrees(1) is about 57.29578 and every result carries the factor's
 * rounding.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class degreesFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("degrees", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return MeeNumberService.ToDecimal(args["1"]) * (decimal)(180 / Math.PI);
        }
    }
}
