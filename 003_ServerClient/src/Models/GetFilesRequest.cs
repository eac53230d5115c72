/*
 * Requests files for a device and sends the version the device already holds; ToString lists the
 * base request members, then CurrentVersion.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models
{
    [DataContract]
    public record GetFilesRequest : BaseDeviceRequest
    {
        /// <summary>
        /// With EmitDefaultValue false, a CurrentVersion of 0 is not written, so the receiver sees
        /// the member as absent and reads back 0 as the default.
        /// </summary>
        [DataMember(Name = "CurrentVersion", EmitDefaultValue = false)]
        public Int32 CurrentVersion { get; set; }


        public override String ToString()
        {
            var builder = new StringBuilder();
            
            builder.Append(nameof(GetFilesRequest));
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(CurrentVersion));
            builder.Append(" = ");
            builder.Append(CurrentVersion);

            return true;
        }
    }
}
