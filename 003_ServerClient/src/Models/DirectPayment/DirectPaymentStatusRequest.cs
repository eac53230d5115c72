/*
 * Serializable request asking for the status of one direct payment by its identifier.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models.DirectPayment
{
    [DataContract]
    public record DirectPaymentStatusRequest : StandartRequest
    {
        [DataMember] public int DirectPaymentId { get; set; }
    }
}
