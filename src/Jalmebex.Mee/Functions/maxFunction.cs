/*
 * Finds the largest number, either among the call's arguments or among the numeric items of a
 * single list argument. Execute picks the path. Both helpers keep the running maximum as a boxed
 * decimal that starts as null, so an input with nothing to compare returns null rather than a
 * number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class maxFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("max", new Type[] { typeof(decimal) }, typeof(decimal), -1));
            functions.Add( new MeeFunction("max", new Type[] { typeof(object) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Only a lone list argument is scanned as a list. A single scalar argument returns its
            // own decimal value.
            if (args.Count == 1 && MeeListService.IsList(args["1"]))
            {
                return MaxList((IEnumerable)args["1"]);
            }
            else
            {
                return Max(args);
            }
        }

        private object Max(Dictionary<string, object> args)
        {
            object max = null;
            foreach (object arg in args.Values)
            {
                // Every argument goes through ToDecimal with no IsNumber check. The first one
                // fills max, and later ones replace it only when strictly greater, so max(3, 7, 5)
                // gives 7.
                if (max == null || MeeNumberService.ToDecimal(arg) > (decimal)max)
                {
                    max = MeeNumberService.ToDecimal(arg);
                }
            }
            return max;
        }

        private object MaxList(IEnumerable arg)
        {
            object max = null;
            foreach (object value in arg)
            {
                // Non-numbers are skipped, so [2, "x", 9] gives 9. A list with no numbers returns
                // null.
                if (MeeNumberService.IsNumber(value))
                {
                    if (max==null || MeeNumberService.ToDecimal(value) > (decimal)max)
                    {
                        max = MeeNumberService.ToDecimal(value);
                    }
                }
            }
            return max;
        }
    }
}
