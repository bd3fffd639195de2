/*
 * Extracts a substring by a 1-based start position and a length. Both are converted with
 * decimal.ToInt32, which drops fractions.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class midFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("mid", new Type[] { typeof(string), typeof(decimal), typeof(decimal) }, typeof(string), 3));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return Mid(MeeTextService.ToString(args["1"]), decimal.ToInt32(MeeNumberService.ToDecimal(args["2"])), decimal.ToInt32(MeeNumberService.ToDecimal(args["3"])));
        }
        private string Mid(string stringValue, int index, int length)
        {
            // Null or empty text, a start below 1, or a start past the last character gives the
            // empty string instead of an error.
            if (!string.IsNullOrEmpty(stringValue) && index > 0 && index <= stringValue.Length)
            {
                // The length is cut to what remains from the start. In mid("hello", 2, 10), 2 + 10
                // > 5, so len = 5 - 2 + 1 = 4 and the result is "ello". mid("hello", 2, 3) gives
                // "ell".
                var len = index + length > stringValue.Length ? stringValue.Length - index + 1 : length;
                return stringValue.Substring(index - 1, len);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
