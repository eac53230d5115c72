/*
 * Request record that names one direct payment to cancel by its id, on top of the base request's
 * members.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models.DirectPayment;

[DataContract]
public record DirectPaymentCancelRequest : StandartRequest
{
	[DataMember]
	public int DirectPaymentId { get; set; }

	/// <summary>
	/// The comma goes in only when the base printed something.
	/// </summary>
	protected override bool PrintMembers(StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}
		builder.Append("DirectPaymentId = ");
		builder.Append(DirectPaymentId);
		return true;
	}
}
