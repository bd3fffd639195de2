/*
 * Drops the fraction of the argument with decimal.Truncate, which rounds toward zero. int(2.7)
 * gives 2 and int(-2.7) gives -2, whereas floor would give -3.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class intFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("int", new Type[] { typeof(decimal) }, typeof(decimal), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return decimal.Truncate(MeeNumberService.ToDecimal(args["1"]));
        }
    }
}
