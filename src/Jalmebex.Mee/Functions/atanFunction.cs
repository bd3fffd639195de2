/*
 * Registers "atan", which takes one decimal argument, and returns its arctangent in radians,
 * computed in double and converted back to decimal.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class atanFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("atan", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Every finite input is accepted, and the result stays strictly between -π/2 and π/2;
            // for example, 1 gives about 0.785.
            return Convert.ToDecimal(Math.Atan(Decimal.ToDouble(MeeNumberService.ToDecimal(args["1"]))));
        }
    }
}
