/*
 * Computes the arithmetic mean as a decimal, either of the call's own arguments or of the numeric
 * items inside a single list argument. Execute chooses the path and hands the argument dictionary
 * or the list to one of two private helpers, which sum through MeeNumberService and then divide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class averageFunction: IMeeFunction
    {   
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> functions = new List<MeeFunction>();
            functions.Add( new MeeFunction("average", new Type[] { typeof(decimal) }, typeof(decimal), -1));
            functions.Add( new MeeFunction("average", new Type[] { typeof(object) }, typeof(decimal), 1));
            return functions;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // The list path is taken only for a lone list argument, so a single scalar argument
            // averages to itself: average(4) gives 4.
            if (args.Count == 1 && MeeListService.IsList(args["1"]))
            {
                return CalcualteListAverage((IEnumerable)args["1"]);
            }
            else
            {
                return CalculateAverage(args);
            }
        }
        private decimal CalculateAverage(Dictionary<string, object> args)
        {
            decimal sum = 0;
            foreach (object arg in args.Values)
            {
                if(MeeNumberService.IsNumber(arg))
                {
                    sum += MeeNumberService.ToDecimal(arg);
                }
                else
                {
                    throw new Exception(string.Format("{0} {1}", "Check argument for method", "AVG"));
                }
            }
            // Divides by the count of all arguments, so average(2, 4, 9) gives 15 / 3 = 5. A
            // non-number throws before this point, and no arguments gives 0 / 0, which throws
            // DivideByZeroException.
            return sum / args.Count;
        }

        private decimal CalcualteListAverage(IEnumerable arg)
        {
            decimal sum = 0;
            int count = 0;
            foreach (object value in arg)
            {
                if (MeeNumberService.IsNumber(value) )
                {
                    sum += MeeNumberService.ToDecimal(value);
                    count++;
                }
            }
            // Non-numbers are skipped and not counted, so [2, "a", 4] gives 6 / 2 = 3. A list
            // holding no numbers leaves count at 0, and the division throws DivideByZeroException.
            return sum / count;
        }
    }
}
