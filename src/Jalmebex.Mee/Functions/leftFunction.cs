/*
 * Returns the first characters of the argument's text, up to the count given as the second
 * argument.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class leftFunction:IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("left", new Type[] { typeof(string), typeof(decimal) }, typeof(string), 2));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // decimal.ToInt32 drops the fraction of the count, so left("hello", 2.9) gives "he".
            return Left(MeeTextService.ToString(args["1"]), decimal.ToInt32(MeeNumberService.ToDecimal(args["2"])));
        }
        private string Left(string stringValue, int count)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                // The count is capped at the string's length, so left("hello", 10) gives "hello".
                // A negative count reaches Substring and throws ArgumentOutOfRangeException.
                return stringValue.Substring(0, count > stringValue.Length ? stringValue.Length : count);
            }
            else
            {
                // Null or empty text gives the empty string, whatever the count.
                return string.Empty;
            }
        }
    }
}
