/*
 * Recognises list values, which some functions (average, max, min) accept as a single argument.
 * A string is not a list, though it is enumerable.
 */
using System.Collections;

namespace Jalmebex.Mee.Services
{
    public static class MeeListService
    {
        public static bool IsList(object value)
        {
            return value is IEnumerable && value is not string;
        }
    }
}
