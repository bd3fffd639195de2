/*
 * Reports whether the argument's text form is a plain decimal numeral.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class isnumberFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("isnumber", new Type[] { typeof(object) }, typeof(bool), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // The pattern allows an optional leading minus, then optional digits and a point, and
            // needs at least one digit at the end. So "-1.5" and ".5" match, while "5.", "+1",
            // "1e3" and "1,000" do not.
            Regex numberPattern = new Regex("^-?\\d*\\.?\\d+$");
            return numberPattern.IsMatch(MeeTextService.ToString(args["1"])) ? true : false;
        }
    }
}
