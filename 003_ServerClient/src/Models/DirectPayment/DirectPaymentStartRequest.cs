/*
 * Request to start a direct payment for a single trip. It carries price, organization, itinerary,
 * vehicle and ticket identity, optional station or zone details and telemetry, and subscription
 * and redirect options, all layered over the shared start-request base. Only members marked
 * DataMember are serialized under the DataContract opt-in.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Server.Client.Models.DirectPayment;

[DataContract]
public record DirectPaymentStartRequest : DirectPaymentStartRequestBase
{
	[DataMember]
	public int FullPrice { get; set; }

	[DataMember]
	public int OrganizationId { get; set; }

	[DataMember]
	public int ItineraryId { get; set; }

	[DataMember]
	public string ItineraryName { get; set; }

	[DataMember]
	public int ItineraryType { get; set; }

	/// <summary>
	/// With EmitDefaultValue set to false, serializers that honour DataContract leave this member
	/// out when it is null, so a trip without station names sends no key at all.
	/// </summary>
	[DataMember(EmitDefaultValue = false)]
	public string EntranceStationName { get; set; }

	[DataMember(EmitDefaultValue = false)]
	public string ExitStationName { get; set; }

	/// <summary>
	/// The zone numbers are nullable so that an omitted value stays distinct from a real station
	/// number 0, and ForwardDirection likewise keeps "not given" apart from false.
	/// </summary>
	[DataMember(EmitDefaultValue = false)]
	public int? ZoneEntranceStationNumber { get; set; }

	[DataMember(EmitDefaultValue = false)]
	public int? ZoneExitStationNumber { get; set; }

	[DataMember(EmitDefaultValue = false)]
	public bool? ForwardDirection { get; set; }

	[DataMember]
	public string VehicleId { get; set; }

	[DataMember]
	public string TicketSerial { get; set; }

	[DataMember]
	public int TicketNumber { get; set; }

	/// <summary>
	/// Telemetry is left out only when it is null; an empty array is not the default value, so it
	/// is still written.
	/// </summary>
	[DataMember(EmitDefaultValue = false)]
	public string[] Telemetry { get; set; }

	[DataMember]
	public bool AllowSubscribe { get; set; }

	[DataMember]
	public string RedirectUrl { get; set; }

	/// <summary>
	/// Writes every member in declaration order after the base's members. Optional members left
	/// null keep their label, for example ", ExitStationName = " with nothing after it.
	/// </summary>
	protected override bool PrintMembers(StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}
		builder.Append("FullPrice = ");
		builder.Append(FullPrice);
		builder.Append(", OrganizationId = ");
		builder.Append(OrganizationId);
		builder.Append(", ItineraryId = ");
		builder.Append(ItineraryId);
		builder.Append(", ItineraryName = ");
		builder.Append(ItineraryName);
		builder.Append(", ItineraryType = ");
		builder.Append(ItineraryType);
		builder.Append(", EntranceStationName = ");
		builder.Append(EntranceStationName);
		builder.Append(", ExitStationName = ");
		builder.Append(ExitStationName);
		builder.Append(", ZoneEntranceStationNumber = ");
		builder.Append(ZoneEntranceStationNumber);
		builder.Append(", ZoneExitStationNumber = ");
		builder.Append(ZoneExitStationNumber);
		builder.Append(", ForwardDirection = ");
		builder.Append(ForwardDirection);
		builder.Append(", VehicleId = ");
		builder.Append(VehicleId);
		builder.Append(", TicketSerial = ");
		builder.Append(TicketSerial);
		builder.Append(", TicketNumber = ");
		builder.Append(TicketNumber);
		builder.Append(", Telemetry = ");
		builder.Append(Telemetry);
		builder.Append(", AllowSubscribe = ");
		builder.Append(AllowSubscribe);
		builder.Append(", RedirectUrl = ");
		builder.Append(RedirectUrl);
		return true;
	}
}
