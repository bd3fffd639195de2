/*
 * Finds the smallest number, either among the call's arguments or among the numeric items of a
 * single list argument. Execute picks the path. Both helpers keep the running minimum as a boxed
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
    public class minFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("min", new Type[] { typeof(decimal) }, typeof(decimal), -1));
            functions.Add( new MeeFunction("min", new Type[] { typeof(object) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Only a lone list argument is scanned as a list. A single scalar argument returns its
            // own decimal value.
            if (args.Count == 1 && MeeListService.IsList(args["1"]))
            {
                return MinList((IEnumerable)args["1"]);
            }
            else
            {
                return Min(args);
            }
        }

        private object Min(Dictionary<string, object> args)
        {
            object min = null;
            foreach (object arg in args.Values)
            {
                // Every argument goes through ToDecimal with no IsNumber check. The first one
                // fills min, and later ones replace it only when strictly smaller, so min(3, 7, 1)
                // keeps 3, skips 7 and ends at 1.
                if (min == null || MeeNumberService.ToDecimal(arg) < (decimal)min)
                {
                    min = MeeNumberService.ToDecimal(arg);
                }
            }
            return min;
        }

        private object MinList(IEnumerable arg)
        {
            object min = null;
            foreach (object value in arg)
            {
                // Non-numbers are skipped, so [4, "x", -2] gives -2. A list with no numbers
                // returns null.
                if (MeeNumberService.IsNumber(value))
                {
                    if (min==null || MeeNumberService.ToDecimal(value) < (decimal)min)
                    {
                        min = MeeNumberService.ToDecimal(value);
                    }
                }
            }
            return min;
        }
    }
}
