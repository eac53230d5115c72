/*
 * Small conversion helpers for strings, nullable values and money amounts. The parsing helpers
 * return a default or null instead of throwing.
 */
using System;
using System.Globalization;

namespace TransportMobileClient.Utils
{
    public static class MiscExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNotNullNorEmpty(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        public static int ToIntOrDefault(this string str, int @default = 0)
        {
            return int.TryParse(str, out var value)
                ? value
                : @default;
        }

        public static decimal? ToDecimalOrNull(this string str)
        {
            // Only digits and a '.' point are allowed. "12.50" gives 12.50, but "-1", "1,000" or "
            // 5" give null, because signs, group separators and whitespace are not permitted.
            return decimal.TryParse(str, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value)
                ? value
                : null;
        }

        public static T GetValueOrThrow<T>(this T? nullable) where T : struct
        {
            return nullable ?? throw new InvalidOperationException("Nullable value is null");
        }

        /// <summary>
        /// Always writes two decimals with a '.' separator, whatever the device culture: 3m gives
        /// "3.00".
        /// </summary>
        public static string Formatted(this decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Преобразует в целое число, округляя по правилам коммерческого округления (6.5 -> 7, -8.5 -> -9).
        /// </summary>
        public static int ToInt(this decimal d)
        {
            // decimal.ToInt32 throws OverflowException when the rounded value is outside the int
            // range.
            return decimal.ToInt32(Math.Round(d, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Перевод копеек в рубли
        /// </summary>
        public static decimal KopeksToRubs(this int kopeks) => (decimal) kopeks / 100;
        
        /// <summary>
        /// Перевод рублей в копейки
        /// </summary>
        public static int RubsToKopeks(this decimal rubs) => (rubs * 100).ToInt();
    }
}
