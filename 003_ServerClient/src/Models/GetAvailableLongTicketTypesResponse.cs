/*
 * Describes the server's answer listing long-term ticket types, along with a device-blocked flag,
 * version numbers and a registration count. Each member is a DataMember without EmitDefaultValue,
 * so zeros and false are still written. ToString wraps PrintMembers in the type name and braces,
 * and PrintMembers chains to the base response's members before appending its own six in
 * declaration order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Server.Client.Models.Data;

namespace Server.Client.Models
{
    [DataContract]
    public record GetAvailableLongTicketTypesResponse : BaseResponse
    {
        [DataMember]
        public List<LongTicketType> LongTicketTypes { get; set; }

        [DataMember]
        public Boolean IsDeviceBlocked { get; set; }

        [DataMember]
        public Int32 CurrentClientSoftwareVersion { get; set; }

        [DataMember]
        public Int32 MinimumAllowedClientSoftwareVersion { get; set; }

        [DataMember]
        public Int32 ServerTariffsFileVersion { get; set; }
        
        [DataMember]
        public Int32 RegistrationCount { get; set; }


        public override String ToString()
        {
            var builder = new StringBuilder();

            builder.Append(nameof(GetAvailableLongTicketTypesResponse));
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');

            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            // The separator depends on what the base returns, so a base with nothing to print
            // leaves no leading comma.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(LongTicketTypes));
            builder.Append(" = ");
            // This goes through StringBuilder.Append(object), so a null list adds nothing after
            // the equals sign instead of throwing.
            builder.Append(LongTicketTypes);
            
            builder.Append(", ");
            builder.Append(nameof(IsDeviceBlocked));
            builder.Append(" = ");
            builder.Append(IsDeviceBlocked);
            
            builder.Append(", ");
            builder.Append(nameof(CurrentClientSoftwareVersion));
            builder.Append(" = ");
            builder.Append(CurrentClientSoftwareVersion);
            
            builder.Append(", ");
            builder.Append(nameof(MinimumAllowedClientSoftwareVersion));
            builder.Append(" = ");
            builder.Append(MinimumAllowedClientSoftwareVersion);
            
            builder.Append(", ");
            builder.Append(nameof(ServerTariffsFileVersion));
            builder.Append(" = ");
            builder.Append(ServerTariffsFileVersion);
            
            builder.Append(", ");
            builder.Append(nameof(RegistrationCount));
            builder.Append(" = ");
            builder.Append(RegistrationCount);

            // Returning true tells ToString, and any derived record that calls this as its base,
            // that members were written and a separator is needed.
            return true;
        }
    }
}
