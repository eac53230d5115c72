namespace TransportMobileClient.Storage
{
    /// <summary>
    /// The values are explicit and not contiguous: 1 to 4, then 99 and 100. Keep existing numbers
    /// unchanged when adding members.
    /// </summary>
    public enum ReplenishmentStatus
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
        /// Отказ внешний (системный, из банка или платежного центра) система
        /// </summary>
        ExternalSystemError = 4,

        /// <summary>
        /// Операция автоматического пополнения кошелька при низком балансе. 
        /// Включение сразу как пользователь выбрал банк
        /// </summary>
        AutoNew = 99,

        /// <summary>
        /// Перешел на форму ввода реквизитов карт в банке для интернет-оплаты. 
        /// </summary>
        AutoSentToBank = 100
    }
}
