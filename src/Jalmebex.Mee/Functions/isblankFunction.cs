/*
 * Reports whether the argument's text form is null or empty. Only those two count as blank: a
 * string of spaces gives false, since nothing trims it.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class isblankFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("isblank", new Type[] { typeof(object) }, typeof(bool), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return string.IsNullOrEmpty(MeeTextService.ToString(args["1"])) ? true : false;
        }
    }
}
