/*
 * Applies bitwise exclusive OR to two arguments parsed as 32-bit integers from their text with
 * int.Parse. Only bits set in exactly one input survive, so bitxor(12, 10) gives 6.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class bitxorFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("bitxor", new Type[] { typeof(decimal), typeof(decimal) }, typeof(bool), 2));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return int.Parse(MeeTextService.ToString(args["1"])) ^ int.Parse(MeeTextService.ToString(args["2"]));
        }
    }
}
