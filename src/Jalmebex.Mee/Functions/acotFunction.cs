/*
 * Registers "acot", which takes one decimal argument, and computes the inverse cotangent in
 * radians as the arctangent of the reciprocal.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class acotFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("acot", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // An input of 0 gives 1.0/0.0 = +Infinity, so the result is π/2. Negative inputs land
            // between -π/2 and 0; for example, -1 gives about -0.785.
            return Convert.ToDecimal(Math.Atan(1.0 / Decimal.ToDouble(MeeNumberService.ToDecimal(args["1"]))));
        }
    }
}
