/*
 * Response to starting a long-ticket payment. The task creation time is always set, while the
 * other fields are nullable, so an absent id, flag or status stays distinct from zero or false.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Server.Client.Models.DirectPayment;

[DataContract]
public record DirectPaymentStartLongTicketResponse : ServerResponse
{
	[DataMember]
	public DateTimeOffset TaskCreateTime { get; set; }

	[DataMember]
	public bool? IsSubscription { get; set; }

	[DataMember]
	public string GateUrl { get; set; }

	[DataMember]
	public int? DirectPaymentId { get; set; }

	[DataMember]
	public int? LongTicketId { get; set; }

	/// <summary>
	/// StringEnumConverter makes Newtonsoft write and read the status as its enum member name
	/// rather than its number, and a null status is written as null.
	/// </summary>
	[DataMember]
	[JsonConverter(typeof(StringEnumConverter))]
	public DirectPaymentStatusEnum? Status { get; set; }

	/// <summary>
	/// A nullable member that is null adds only its label, because StringBuilder.Append with a null
	/// object appends nothing; an unset GateUrl gives ", GateUrl = " and nothing after it.
	/// </summary>
	protected override bool PrintMembers(StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}
		builder.Append("TaskCreateTime = ");
		builder.Append(TaskCreateTime);
		builder.Append(", IsSubscription = ");
		builder.Append(IsSubscription);
		builder.Append(", GateUrl = ");
		builder.Append(GateUrl);
		builder.Append(", DirectPaymentId = ");
		builder.Append(DirectPaymentId);
		builder.Append(", LongTicketId = ");
		builder.Append(LongTicketId);
		builder.Append(", Status = ");
		builder.Append(Status);
		return true;
	}
}
