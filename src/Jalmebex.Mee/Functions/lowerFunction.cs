/*
 * Lowercases the argument's text.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class lowerFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("lower", new Type[] { typeof(string) }, typeof(string), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Null or empty text returns the empty string, so a null never reaches ToLower.
            if (!string.IsNullOrEmpty(MeeTextService.ToString(args["1"])))
            {
                return MeeTextService.ToString(args["1"]).ToLower();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
