/*
 * Serializable status reply with the start response's fields plus a long ticket id, ticket details
 * and a check URL. The subscription flag here is named IsSubscribe, not IsSubscription, so its
 * JSON key differs between the two replies.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Server.Client.Models.DirectPayment
{
    [DataContract]
    public record DirectPaymentStatusResponse : ServerResponse
    {
        [DataMember] public DateTimeOffset TaskCreateTime { get; set; }
        [DataMember] public bool? IsSubscribe { get; set; }
        [DataMember] public string GateUrl { get; set; }
        [DataMember] public int? DirectPaymentId { get; set; }
        [DataMember] public int? PaymentId { get; set; }
        [DataMember] public int? LongTicketId { get; set; }
        [DataMember] public DirectPaymentTicketInfo TicketInfo { get; set; }
        [DataMember] public string CheckURL { get; set; }
        
        /// <summary>
        /// Status travels as the enum name through StringEnumConverter, as in the start response.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public DirectPaymentStatusEnum? Status { get; set; }
    }
}
