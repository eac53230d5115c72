/*
 * Extracts a route number and an optional letter suffix from a route name that starts with the №
 * sign.
 */
using System.Text.RegularExpressions;

namespace TransportMobileClient.Storage
{
    public static class RouteNameParser
    {
        /// <summary>
        /// A space must follow the number and letters, so "№12А Центр" gives 12 and "А", while a
        /// bare "№12А" does not match.
        /// </summary>
        public static readonly Regex Regex = new Regex(@"^№(?<Number>\d+)(?<Letter>\w*) ");

        public static (int Number, string Letter)? Parse(string name)
        {
            var match = Regex.Match(name);
            if (match.Success)
            {
                var numberRaw = match.Groups["Number"].Value;
                // TryParse fails when the digits overflow int, so such names also give null.
                if (!int.TryParse(numberRaw, out var number))
                    return null;
                var letter = match.Groups["Letter"].Value;
                return (number, letter);
            }
            return null;
        }
    }
}
