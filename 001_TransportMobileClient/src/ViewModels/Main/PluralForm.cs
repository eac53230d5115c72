namespace TransportMobileClient.ViewModels.Main
{
    public static class PluralForm
    {
        /// <summary>
        /// Сформировать множественную форму слова (плюраль)
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="nominativ">Слово в единственном числе</param>
        /// <param name="genetiv">Слово в единственном числе в генетиве</param>
        /// <param name="plural">Слово во множественном числе</param>
        /// <returns>Полученная множественная форма слова</returns>
        public static string Generate(int number, string nominativ, string genetiv, string plural)
        {
            // Russian plural rule: 11–19 always take the plural form, e.g. 12, 112 and 15 all give
            // plural.
            var lastTwoDigits = number % 100;
            if (lastTwoDigits > 4 && lastTwoDigits < 20)
                return plural;

            var lastDigit = number % 10;
            // Otherwise the last digit decides: 1 gives nominativ (21), 2–4 give genetiv (23), and
            // 0 or 5–9 give plural (20, 25).
            if (lastDigit < 5)
            {
                return lastDigit switch
                {
                    0 => plural,
                    1 => nominativ,
                    _ => genetiv
                };
            }

            return plural;
        }
    }
}
