/*
 * A function callable from a formula. The parser finds every implementation in the assembly by
 * reflection, and GetInfo lists the name and overloads it answers to.
 */
using System.Collections.Generic;

namespace Jalmebex.Mee.Interfaces
{
    public interface IMeeFunction
    {
        List<MeeFunction> GetInfo();

        /// <summary>
        /// Runs the function. Arguments are keyed by position as strings starting at "1".
        /// </summary>
        object Execute(Dictionary<string, object> args, ExpressionContext dc);
    }
}
