/*
 * Response record returning an array of LongTicket entries alongside the inherited ServerResponse
 * fields.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record GetLongTicketsResponse : ServerResponse
    {
        [DataMember]
        public LongTicket[] LongTickets { get; set; }
    }
}
