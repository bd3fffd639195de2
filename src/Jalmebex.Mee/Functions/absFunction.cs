/*
 * Registers the one-argument function "abs", which takes and returns decimal, and computes the
 * absolute value of its argument.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class absFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("abs", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Arguments are keyed by position as strings starting at "1". Unlike the trigonometric
            // functions, the result is rounded under dc, so -2.5 yields Round(2.5).
            return MeeNumberService.Round(Math.Abs(MeeNumberService.ToDecimal(args["1"])), dc);
        }
    }
}
