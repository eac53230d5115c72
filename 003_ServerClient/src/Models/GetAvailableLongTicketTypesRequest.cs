/*
 * Carries an organisation id and a route file id on top of the device request fields, and the data
 * contract serializer picks both up through their DataMember attributes. ToString and PrintMembers
 * replace the record's generated text, so base members are printed first and these two follow.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models
{
    /// <summary>
    /// Request for the long-term ticket types on sale for an organisation and route file.
    /// </summary>
    [DataContract]
    public record GetAvailableLongTicketTypesRequest : BaseDeviceRequest
    {
        [DataMember]
        public int OrganizationId { get; set; }

        [DataMember]
        public int RouteFileId { get; set; }


        public override String ToString()
        {
            var builder = new StringBuilder();
            
            builder.Append(nameof(GetAvailableLongTicketTypesRequest));
            builder.Append(" { ");
            // PrintMembers here always returns true, so a space always comes before the closing
            // brace.
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            // A comma is added only when the base reports that it wrote members; with none the
            // text reads "GetAvailableLongTicketTypesRequest { OrganizationId = 5, RouteFileId = 2
            // }".
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(OrganizationId));
            builder.Append(" = ");
            builder.Append(OrganizationId);
            
            builder.Append(", ");
            builder.Append(nameof(RouteFileId));
            builder.Append(" = ");
            builder.Append(RouteFileId);

            return true;
        }
    }
}
