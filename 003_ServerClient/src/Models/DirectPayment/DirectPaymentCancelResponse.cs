/*
 * Cancel response with no members of its own, so its text form matches the base response's.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models.DirectPayment;

[DataContract]
public record DirectPaymentCancelResponse : ServerResponse
{
	protected override bool PrintMembers(StringBuilder builder)
	{
		return base.PrintMembers(builder);
	}
}
