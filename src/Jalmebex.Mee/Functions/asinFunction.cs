/*
 * Registers "asin", which takes one decimal argument, and returns the inverse sine in radians as a
 * decimal. Inputs outside [-1, 1] are rejected.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class asinFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("asin", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            var vvalue = Decimal.ToDouble(MeeNumberService.ToDecimal(args["1"]));
            // The range check keeps Math.Asin from producing NaN, which Convert.ToDecimal cannot
            // take. In range, the result lies between -π/2 and π/2; for example, 1 gives about
            // 1.5708.
            if (vvalue >= -1 && vvalue <= 1)
            {
                return Convert.ToDecimal(Math.Asin(vvalue));
            }
            else
            {
                throw new Exception("Value input must be greater than or equal to -1, but less than or equal to 1.");
            }
        }
    }
}
