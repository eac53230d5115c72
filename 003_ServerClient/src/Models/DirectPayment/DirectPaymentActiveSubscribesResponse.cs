/*
 * Response record that carries the carrier ids of active subscriptions and adds them to the base
 * response's members and to the record's text form.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models.DirectPayment;

[DataContract]
public record DirectPaymentActiveSubscribesResponse : ServerResponse
{
	[DataMember]
	public List<int> ActiveSubscriptionCarrierIds { get; set; } = new List<int>();

	protected override bool PrintMembers(StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}
		builder.Append("ActiveSubscriptionCarrierIds = ");
		builder.Append(ActiveSubscriptionCarrierIds);
		return true;
	}
}
