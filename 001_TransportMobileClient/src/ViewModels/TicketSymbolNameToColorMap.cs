using System;
using System.Collections.Generic;
using System.Linq;
using TransportMobileClient.Utils;
using Xamarin.Forms;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Список допутимых цветов иконок билетов в виде кода цвета(символьного имени)
    /// </summary>
    internal static class TicketSymbolNameToColorMap
    {
        /// <summary>
        /// Мапа цветов иконок билетов в виде кода цвета(символьного имени) -> цвет
        /// </summary>
        private static readonly Dictionary<string, Color> NameToColorMap = new Dictionary<string, Color>(StringComparer.InvariantCultureIgnoreCase)
        {
            ["orange"] = Color.FromHex("FF6600"),
            ["yellow"] = Color.FromHex("FFFF00"),
            ["green"] = Color.FromHex("00FF00"),
            ["cyan"] = Color.FromHex("00FFFF"),
            ["blue"] = Color.FromHex("0000FF"),
            ["purple"] = Color.FromHex("9900CC"),
            ["brown"] = Color.FromHex("663333"),
        };

        /// <summary>
        /// Цвет по умолчанию для иконки, задавать цвет необязательно, поэтому цвет может быть не задан
        /// </summary>
        public static Color GetOrDefault(string colorName, Color defaultColor)
        {
            // No colour is a valid case; null or empty falls back to the caller's default instead
            // of reaching the dictionary, whose lookup would throw on a null key.
            if (colorName.IsNullOrEmpty())
            {
                return defaultColor;
            }

            // Lookup ignores case, so "Orange" and "ORANGE" map to the same colour; unknown names
            // also fall back to the default.
            return NameToColorMap.TryGetValue(colorName, out var color) ? color : defaultColor;
        }

        /// <summary>
        /// Returns a fresh copy of the keys each call, in the dictionary's enumeration order.
        /// </summary>
        public static string[] GetAllNames() => NameToColorMap.Keys.ToArray();
    }
}
