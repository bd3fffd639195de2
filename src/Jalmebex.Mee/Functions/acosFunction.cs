/*
 * Registers "acos", which takes one decimal argument, and returns the inverse cosine in radians as
 * a decimal. Inputs outside [-1, 1] are rejected.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class acosFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("acos", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            var vvalue = Decimal.ToDouble(MeeNumberService.ToDecimal(args["1"]));
            // Outside [-1, 1], Math.Acos would give NaN, which Convert.ToDecimal cannot take, so
            // such inputs throw this message instead. For example, 1 gives 0 and -1 gives about
            // 3.14159.
            if (vvalue >= -1 && vvalue <= 1)
            {
                return Convert.ToDecimal(Math.Acos(vvalue));
            }
            else
            {
                throw new Exception("Value input must be greater than or equal to -1, but less than or equal to 1.");
            }
        }
    }
}
