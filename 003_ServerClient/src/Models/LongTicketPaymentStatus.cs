/*
 * Long ticket payment states numbered from 1, with no zero member.
 */
namespace Server.Client.Models
{
    public enum LongTicketPaymentStatus
    {
        New = 1,
        Confirmed = 2,
        BankError = 3,
        ExternalError = 4
    }
}
