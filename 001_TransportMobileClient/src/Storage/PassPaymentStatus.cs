namespace TransportMobileClient.Storage
{
    /// <summary>
    /// Используется для абонементов напрямую с автоматом валидации без основного аккаунта
    /// </summary>
    public enum PassPaymentStatus
    {
        /// <summary>
        /// Новая
        /// </summary>
        New = 1,

        /// <summary>
        /// Осуществлена успешно
        /// </summary>
        ProcessedSuccess = 2,

        /// <summary>
        /// Отказ банка
        /// </summary>
        BankError = 3,

        /// <summary>
        /// Отказ аккаунт системы
        /// </summary>
        AccountSystemError = 4
    }
}
