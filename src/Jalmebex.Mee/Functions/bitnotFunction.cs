/*
 * Returns the bitwise complement of the argument, parsed as a 32-bit integer from its text. In
 * two's complement this equals -(n + 1), so bitnot(5) gives -6. Text that int.Parse rejects, such
 * as a fraction, throws.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class bitnotFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("bitnot", new Type[] { typeof(decimal) }, typeof(bool), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return ~int.Parse(MeeTextService.ToString(args["1"]));
        }
    }
}
