/*
 * Converts one argument to a boolean and is registered for both string and decimal inputs. Execute
 * passes the value to ToBool, which accepts only a 1 or 0 form for non-decimal values.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class boolFunction: IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("bool", new Type[] { typeof(string) }, typeof(bool), 1));
            functions.Add( new MeeFunction("bool", new Type[] { typeof(decimal) }, typeof(bool), 1));
            return functions;
        }
        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            return ToBool(args["1"]);
        }
        private bool ToBool(object value)
        {
            if (value is decimal)
            {
                // Any decimal other than exactly 1 is false, including 2 or 0.5, and none of them
                // raises an error.
                return (decimal)value == 1 ? true : false;
            }
            else if (!value.ToString().Equals("1") && !value.ToString().Equals("0"))
            {
                // Non-decimal values are compared by their ToString text, so only "1" and "0"
                // pass. Values such as "true" or " 1" reach this throw.
                throw new Exception(string.Format("{0} {1}", "Check argument for method", "BOOL(), expect 1 or 0"));
            }
            else
            {
                return value.ToString().Equals("1") ? true : false;
            }
        }
    }
}
