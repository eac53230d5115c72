/*
 * Resolves a ticket icon name, compared case-insensitively, to a glyph string and a solid flag. It
 * falls back to a caller-supplied default for null, empty or unknown names, and exposes the list
 * of accepted names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Список допутимых иконок билетов в виде кода иконки(символьного имени)
    /// </summary>
    internal static class TicketSymbolNameToRepresentationMap
    {
        /// <summary>
        /// Мапа кода иконки(символьного имени) -> знак иконки и её структура
        /// </summary>
        private static readonly Dictionary<string, (string Glyph, bool IsSolid)> NameToRepresentationMap =
            new Dictionary<string, (string Glyph, bool IsSolid)>(StringComparer.InvariantCultureIgnoreCase)
            {
                // Keys are icon names; the flag is false only for circle and square, and true for
                // every other entry.
                ["angle-double-right"] = ("\uf101", true),
                ["bicycle"] = ("\uF206", true),
                ["bolt"] = ("\uF0E7", true),
                ["bus"] = ("\uF207", true),
                ["carrot"] = ("\uF787", true),
                ["cat"] = ("\uF6BE", true),
                ["child"] = ("\uf1ae", true),
                ["circle"] = ("\uF111", false),
                ["cloud-sun"] = ("\uF6C4", true),
                ["coffee"] = ("\uf0f4", true),
                ["crown"] = ("\uF521", true),
                ["dove"] = ("\uF4BA", true),
                ["flag"] = ("\uF024", true),
                ["grin"] = ("\uF580", true),
                ["guitar"] = ("\uF7A6", true),
                ["hand-peace"] = ("\uf25b", true),
                ["heart"] = ("\uf004", true),
                ["paw"] = ("\uF1B0", true),
                ["plane"] = ("\uF072", true),
                ["seedling"] = ("\uf4d8", true),
                ["star"] = ("\uf005", true),
                ["swimmer"] = ("\uF5C4", true),
                ["thumbs-up"] = ("\uF164", true),
                ["square"] = ("\uF0C8", false),
                ["barcode"] = ("\uF02A", true),
            };

        /// <summary>
        /// Иконка по умолчанию (задавать иконку не обязательно)
        /// </summary>
        public static (string Glyph, bool IsSolid) GetOrDefault(string symbolName, (string Glyph, bool IsSolid) defaultRepresentation)
        {
            // Guards the lookup, since TryGetValue throws on a null key.
            if (symbolName.IsNullOrEmpty())
            {
                return defaultRepresentation;
            }

            // Example: "BUS" matches the bus entry through the ignore-case comparer, while "train"
            // returns defaultRepresentation.
            return NameToRepresentationMap.TryGetValue(symbolName, out var rep) ? rep : defaultRepresentation;
        }

        /// <summary>
        /// Returns a new array of the keys, so changing it does not affect the map.
        /// </summary>
        public static string[] GetAllNames() => NameToRepresentationMap.Keys.ToArray();
    }
}
