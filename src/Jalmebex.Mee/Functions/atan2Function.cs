/*
 * Registers "atan2", which takes two decimal arguments, and returns in radians the angle of the
 * point they describe.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class atan2Function : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("atan2", new Type[] { typeof(decimal), typeof(decimal) }, typeof(decimal),2));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Argument "1" goes to Math.Atan2 as y and "2" as x, so atan2(1, -1) gives about 2.356
            // (3π/4). The result ranges from -π to π.
            return Convert.ToDecimal(Math.Atan2(Decimal.ToDouble(MeeNumberService.ToDecimal(args["1"])), Decimal.ToDouble(MeeNumberService.ToDecimal(args["2"]))));
        }
    }
}
