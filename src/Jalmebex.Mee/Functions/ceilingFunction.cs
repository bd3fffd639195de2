/*
 * Rounds a number up. With one argument it goes to the next integer; with a second argument it
 * goes to the next multiple of it, by dividing, taking the ceiling of the quotient and multiplying
 * back.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class ceilingFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("ceiling", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            functions.Add( new MeeFunction("ceiling", new Type[] { typeof(decimal), typeof(decimal) }, typeof(decimal), 2));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            if (args.Count == 1)
            {
                return Math.Ceiling(MeeNumberService.ToDecimal(args["1"]));
            }
            else
            {
                // ceiling(7, 5): 7 / 5 = 1.4, its ceiling is 2, and 2 times 5 gives 10.
                // ceiling(-7, 5): -1.4 rounds up to -1, giving -5. A zero step throws
                // DivideByZeroException.
                return Math.Ceiling(MeeNumberService.ToDecimal(args["1"]) / MeeNumberService.ToDecimal(args["2"])) * MeeNumberService.ToDecimal(args["2"]);
            }
        }
    }
}
