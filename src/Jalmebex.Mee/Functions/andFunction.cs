/*
 * Registers "and", which takes bool arguments and returns bool, with -1 where the other functions
 * give their argument count.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Mee.Enums;
using Jalmebex.Mee.Interfaces;
using Jalmebex.Mee.Services;

namespace Jalmebex.Mee.Models.Functions
{
    public class andFunction : IMeeFunction
    {
        public List<MeeFunction> GetInfo()
        {
            List<MeeFunction> list = new List<MeeFunction>();

            list.Add(new MeeFunction("and", new Type[] { typeof(bool) }, typeof(bool), -1));
            return list;
        }

        public object Execute(Dictionary<string, object> args, ExpressionContext dc)
        {
            // Returns false at the first argument that is not a bool or is false. With no
            // arguments the loop is skipped and the result is true.
            foreach (var arg in args.Values)
            {
                if (!(arg is bool) || ((bool)arg) == false)
                    return false;
            }

            return true;
        }
    }
}
