/*
 * Direct payment states. The values jump from 3 to 103, so the codes are not sequential.
 */
namespace Server.Client.Models.DirectPayment
{
    public enum DirectPaymentStatusEnum
    {
        PreCreated = 0,
        WaitPayment = 1,
        MoneyTransferSuccess = 2,
        ClientPaymentCompleted = 3,
        MoneyTransferError = 103,
        ClientCancelRequested = 105,
        OperationCancelled = 106
    }
}
