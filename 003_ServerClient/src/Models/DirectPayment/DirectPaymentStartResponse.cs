/*
 * Serializable reply to a start-payment request. It extends ServerResponse with the task creation
 * time, a gate URL and optional identifiers.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Server.Client.Models.DirectPayment
{
    [DataContract]
    public record DirectPaymentStartResponse : ServerResponse
    {
        [DataMember] public DateTimeOffset TaskCreateTime { get; set; }
        [DataMember] public bool? IsSubscription { get; set; }
        [DataMember] public string GateUrl { get; set; }
        [DataMember] public int? DirectPaymentId { get; set; }
        [DataMember] public int? PaymentId { get; set; }

        /// <summary>
        /// StringEnumConverter makes Newtonsoft.Json write and read Status as the enum member name
        /// instead of its number.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public DirectPaymentStatusEnum? Status { get; set; }
    }
}
