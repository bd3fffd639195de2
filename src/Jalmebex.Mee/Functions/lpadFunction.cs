/*
 * Pads the argument's text on the left with a repeated pad string until it reaches a target
 * length. Execute converts the length with decimal.ToInt32, which drops any fraction. LeftPad then
 * picks one of three cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            // Non-empty text with an empty pad comes back unchanged. Empty text with an empty pad
            // falls to the last branch and gives the empty string.
            if (!string.IsNullOrEmpty(stringValue) && string.IsNullOrEmpty(padString))
            {
                return stringValue;
            }
            else if (!string.IsNullOrEmpty(padString))
            {
                // The pad string is repeated, and cut, to fill up to the length.
                int padLength = Math.Max(length - stringValue.Length, 0);
                // lpad("7", 3, "0"): padLength is 2, giving "00" + "7" = "007". With pad "ab" and
                // length 5 on "x", "abababab" is cut to "abab". Text already at or past the length
                // gets padLength 0 and is returned whole, never cut.
                return string.Concat(Enumerable.Repeat(padString, padLength)).Substring(0, padLength) + stringValue;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
