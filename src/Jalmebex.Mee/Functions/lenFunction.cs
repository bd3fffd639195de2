/*
 * Returns the length of the argument's text form in UTF-16 code units, so a character outside the
 * basic plane counts as 2. An empty string gives 0.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class lenFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("len", new Type[] { typeof(string) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return MeeTextService.ToString(args["1"]).Length;
        }
    }
}
