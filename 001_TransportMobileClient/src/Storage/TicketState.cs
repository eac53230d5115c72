namespace TransportMobileClient.Storage
{
    /// <summary>
    /// Статусы нужны чтобы отслеживать когда прошла оплата в сервере, а клиент не получил об этом ответа
    /// </summary>
    public static class TicketState
    {
        /// <summary>
        /// Просто сгенерированный и только что созданный
        /// </summary>
        public const int Unsent = 0;

        /// <summary>
        /// Отправлен на продажу. Возможно там с какой-то ошибкой сервер найдет свой ответ, а клиент потерял этот ответ.
        /// Все равно обязательно проверять на сервере
        /// </summary>
        public const int Confirmed = 1;

        /// <summary>
        /// Запрошен возврат
        /// </summary>
        public const int CancellationRequested = 2;

        /// <summary>
        /// Возврат произведен
        /// </summary>
        public const int Cancelled = 3;
    }
}
