/*
 * Serializable reply to a carrier subscription request, with a gate URL and whether a subscription
 * is already active.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models.DirectPayment
{
    [DataContract]
    public record DirectPaymentSubscribeOnCarrierResponse : ServerResponse
    {
        [DataMember] public string GateUrl { get; set; }
        [DataMember] public bool HasActiveSubscription { get; set; }
    }
}
