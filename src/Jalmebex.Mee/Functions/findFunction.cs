/*
 * Finds the 1-based position of the first argument's text inside the second's. An optional third
 * argument gives a 1-based start position. FindChar returns the zero-based index from
 * string.IndexOf, and Execute shifts it.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class findFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("find", new Type[] { typeof(string), typeof(string), typeof(decimal) }, typeof(decimal), 3));
            functions.Add( new MeeFunction("find", new Type[] { typeof(string), typeof(string) }, typeof(decimal), 2));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            var index = FindChar(args);
            // A found position gains 1 but a miss stays -1. So find("l", "hello") gives 3 and
            // find("z", "hello") gives -1.
            return index >= 0 ? index + 1 : index;
        }

        public int FindChar(Dictionary<string, object> args)
        {
            if (args.Count == 2)
            {
                return MeeTextService.ToString(args["2"]).IndexOf(MeeTextService.ToString(args["1"]));
            }
            else
            {
                // The start moves from 1-based to 0-based, so find("l", "hello", 4) searches from
                // index 3 and gives 4. A start below 1 becomes negative and throws
                // ArgumentOutOfRangeException.
                return MeeTextService.ToString(args["2"]).IndexOf(MeeTextService.ToString(args["1"]), decimal.ToInt32(MeeNumberService.ToDecimal(args["3"])) - 1);
            }
        }
    }
}
