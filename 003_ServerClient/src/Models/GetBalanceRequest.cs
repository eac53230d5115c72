/*
 * Asks for a device balance with an optional Force flag. Because EmitDefaultValue is false, a null
 * Force is left out of the serialized payload. ToString uses the same layout as the other
 * requests: base members first, then its own.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models
{
    [DataContract]
    public record GetBalanceRequest : BaseDeviceRequest
    {
        [DataMember(Name="Force", EmitDefaultValue = false)]
        public Boolean? Force { get; set; }


        public override String ToString()
        {
            var builder = new StringBuilder();
            
            builder.Append(nameof(GetBalanceRequest));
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

            builder.Append(nameof(Force));
            builder.Append(" = ");
            // When Force is null, Append gets a null object and writes nothing, so the text ends
            // in "Force = " before the closing space.
            builder.Append(Force);

            return true;
        }
    }
}
