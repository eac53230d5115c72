/*
 * Request record that names an organization and a route file, on top of the inherited
 * BaseDeviceRequest fields, with init-only values.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record GetLongTicketsRequest : BaseDeviceRequest
    {
        [DataMember(Name = "OrganizationId")]
        public int OrganizationId { get; init; }

        [DataMember(Name = "RouteFileId")]
        public int RouteFileId { get; init; }
    }
}
