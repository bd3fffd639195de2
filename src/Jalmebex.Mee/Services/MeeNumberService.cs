/*
 * Number handling shared by operators and functions: which values count as numbers, converting
 * them to decimal, and rounding under an ExpressionContext.
 */
using System;
using System.Globalization;

namespace Jalmebex.Mee.Services
{
    public static class MeeNumberService
    {
        /// <summary>
        /// True for the numeric types and for strings holding a number in invariant culture, so a
        /// CSV field bound as "12.5" takes part in arithmetic and comparisons.
        /// </summary>
        public static bool IsNumber(object value)
        {
            switch (value)
            {
                case decimal or int or long or short or byte or sbyte or uint or ulong or ushort:
                    return true;
                case double d:
                    return double.IsFinite(d);
                case float f:
                    return float.IsFinite(f);
                case string s:
                    return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                default:
                    return false;
            }
        }

        public static decimal ToDecimal(object value)
        {
            if (value is string s)
                return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        public static decimal Round(decimal value, ExpressionContext dc)
        {
            return dc?.Decimals is int decimals ? Math.Round(value, decimals, MidpointRounding.AwayFromZero) : value;
        }

        public static decimal Round(object value, ExpressionContext dc)
        {
            return Round(ToDecimal(value), dc);
        }
    }
}
