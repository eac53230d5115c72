/*
 * Replenishment states run 1 to 4, with the auto replenishment states at 99 and 100.
 */
namespace Server.Client.Models
{
    public enum ReplenishmentStatusDTO
    {
        New = 1,
        ProcessedSuccess = 2,
        BankError = 3,
        ExternalSystemError = 4,
        // авто пополнение
        AutoNew = 99,
        AutoSentToBank = 100
    }
}
