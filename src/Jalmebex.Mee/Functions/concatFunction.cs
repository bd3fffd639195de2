/*
 * Joins any number of arguments into one string, turning each to text with
 * MeeTextService.ToString.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class concatFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("concat", new Type[] { typeof(object) }, typeof(string), -1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            string strConcat = string.Empty;
            foreach(var arg in args.Values)
            {
                // Pieces are appended in the order the dictionary enumerates its values. With no
                // arguments the result is the empty string.
                strConcat += MeeTextService.ToString(arg);
            }
            return strConcat;
        }
    }
}
