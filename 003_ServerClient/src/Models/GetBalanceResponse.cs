/*
 * Holds the balance returned for a device, the time it was last brought up to date, and two
 * auto-replenishment flags. All four members use EmitDefaultValue = false, so a zero balance,
 * false flags or a default DateTimeOffset are dropped from the serialized message. A reader then
 * gets the type defaults back instead. ToString and PrintMembers build the record text with base
 * members first.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models
{
    [DataContract]
    public record GetBalanceResponse : BaseResponse
    {
        /// <summary>
        /// A balance of 0 looks the same on the wire as a missing balance, since both are omitted.
        /// </summary>
        [DataMember(Name = "Balance", EmitDefaultValue = false)]
        public Int32 Balance { get; set; }

        [DataMember(Name = "BalanceActualizationDateTime", EmitDefaultValue = false)]
        public DateTimeOffset BalanceActualizationDateTime { get; set; }

        [DataMember(Name = "IsAutoReplenishmentEnabled", EmitDefaultValue = false)]
        public Boolean IsAutoReplenishmentEnabled { get; set; }

        [DataMember(Name = "IsLastReplenishmentAutomatic", EmitDefaultValue = false)]
        public Boolean IsLastReplenishmentAutomatic { get; set; }


        public override String ToString()
        {
            var builder = new StringBuilder();
            
            builder.Append(nameof(GetBalanceResponse));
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

            builder.Append(nameof(Balance));
            builder.Append(" = ");
            builder.Append(Balance);
            
            builder.Append(", ");
            builder.Append(nameof(BalanceActualizationDateTime));
            builder.Append(" = ");
            // The DateTimeOffset is formatted by its own ToString under the current culture, and
            // the text includes the offset.
            builder.Append(BalanceActualizationDateTime);
            
            builder.Append(", ");
            builder.Append(nameof(IsAutoReplenishmentEnabled));
            builder.Append(" = ");
            builder.Append(IsAutoReplenishmentEnabled);
            
            builder.Append(", ");
            builder.Append(nameof(IsLastReplenishmentAutomatic));
            builder.Append(" = ");
            builder.Append(IsLastReplenishmentAutomatic);

            return true;
        }
    }
}
