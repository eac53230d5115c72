/*
 * Start-payment request that keeps every inherited base field and adds one flag allowing a
 * subscription.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models.DirectPayment
{
    [DataContract]
    public record DirectPaymentSubscribeStatusRequest: DirectPaymentStartRequestBase
    {
        [DataMember] public bool AllowSubscribe { get; set; }
    }
}
