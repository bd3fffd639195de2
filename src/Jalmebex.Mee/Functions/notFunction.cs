/*
 * Negates a boolean argument after turning it to text and parsing it with bool.Parse. bool.Parse
 * accepts "True" or "false" in any case but throws FormatException for forms such as "1".
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class notFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("not", new Type[] { typeof(bool) }, typeof(bool), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return !bool.Parse(MeeTextService.ToString(args["1"]));
        }
    }
}
