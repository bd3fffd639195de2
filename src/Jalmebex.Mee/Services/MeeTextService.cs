/*
 * Turns formula values into text in invariant culture. Decimals lose trailing zeros, so 5.0 reads
 * "5", and null reads as the empty string.
 */
using System;
using System.Globalization;

namespace Jalmebex.Mee.Services
{
    public static class MeeTextService
    {
        public static string ToString(object value)
        {
            if (value is decimal d)
                return d.ToString("0.############################", CultureInfo.InvariantCulture);

            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
