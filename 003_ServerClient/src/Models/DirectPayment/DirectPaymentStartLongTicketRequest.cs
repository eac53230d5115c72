/*
 * Request to start a direct payment for a long ticket. It is identified by type, series and
 * number, and adds subscription and redirect options to the shared start-request base.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models.DirectPayment;

[DataContract]
public record DirectPaymentStartLongTicketRequest : DirectPaymentStartRequestBase
{
	[DataMember]
	public int LongTicketTypeId { get; set; }

	[DataMember]
	public string Series { get; set; }

	[DataMember]
	public int Number { get; set; }

	[DataMember]
	public bool AllowSubscribe { get; set; }

	[DataMember]
	public string RedirectUrl { get; set; }

	/// <summary>
	/// The record's ToString calls this. A true return from the base means it already wrote
	/// members, so a separator comes first, then this type's five fields in declaration order.
	/// </summary>
	protected override bool PrintMembers(StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}
		builder.Append("LongTicketTypeId = ");
		builder.Append(LongTicketTypeId);
		builder.Append(", Series = ");
		builder.Append(Series);
		builder.Append(", Number = ");
		builder.Append(Number);
		builder.Append(", AllowSubscribe = ");
		builder.Append(AllowSubscribe);
		builder.Append(", RedirectUrl = ");
		builder.Append(RedirectUrl);
		return true;
	}
}
