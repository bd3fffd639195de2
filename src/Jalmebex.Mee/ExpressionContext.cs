/*
 * The state an evaluation runs in: the values bound to variable names, and the number of decimal
 * places MeeNumberService.Round rounds to.
 */
using System.Collections.Generic;

namespace Jalmebex.Mee
{
    public class ExpressionContext
    {
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Decimal places kept by MeeNumberService.Round, halves away from zero; null, the
        /// default, leaves numbers unrounded.
        /// </summary>
        public int? Decimals { get; set; }
    }
}
