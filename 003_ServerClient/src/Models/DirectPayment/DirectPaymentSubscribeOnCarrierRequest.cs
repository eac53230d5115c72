/*
 * Serializable request to turn a subscription with one carrier on or off, passing a redirect URI.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models.DirectPayment
{
    [DataContract]
    public record DirectPaymentSubscribeOnCarrierRequest : StandartRequest
    {
        [DataMember] public bool Subscribe { get; set; }
        [DataMember] public int CarrierId { get; set; }
        [DataMember] public string RedirectUri { get; set; }
    }
}
