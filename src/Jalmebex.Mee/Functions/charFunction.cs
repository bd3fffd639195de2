/*
 * Returns the character whose UTF-16 code is the argument. decimal.ToInt32 drops the fraction
 * toward zero, so 65.9 gives 'A'. Convert.ToChar throws OverflowException outside 0 to 65535.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class charFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("char", new Type[] { typeof(decimal) }, typeof(string), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return Convert.ToChar(decimal.ToInt32(MeeNumberService.ToDecimal(args["1"])));
        }
    }
}
