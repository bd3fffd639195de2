using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class lpadFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("lpad", new Type[] { typeof(string), typeof(decimal), typeof(string) }, typeof(string), 3));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return LeftPad(MeeTextService.ToString(args["1"]), decimal.ToInt32(MeeNumberService.ToDecimal(args["2"])), MeeTextService.ToString(args["3"]));
        }
        private string LeftPad(string stringValue, int length, string padString)
        {
            if (!string.IsNullOrEmpty(stringValue) && string.IsNullOrEmpty(padString))
            {
                return stringValue;
            }
            else if (!string.IsNullOrEmpty(padString))
            {
                return stringValue.PadLeft(length, char.Parse(padString));
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
