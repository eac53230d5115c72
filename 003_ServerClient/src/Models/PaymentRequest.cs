/*
 * Describes one payment sent to the server: a client operation id, amounts, organization and
 * itinerary, station names or zone numbers, vehicle, ticket and telemetry. Every member skips its
 * default value, so what reaches the wire depends on its type. A plain int at 0, Guid.Empty, or a
 * null string or list is dropped, while a nullable holding 0 or false is still sent. A receiver
 * therefore can't tell a non-nullable field set to 0 from one never set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record PaymentRequest : BaseDeviceRequest
    {
        private Guid clientOperationId;

        private int amount;

        private int fullPrice;

        private int organizationId;

        private int itineraryId;

        private string itineraryName;

        private int itineraryType;

        private int regionCode;

        private string entranceStationName;

        private string exitStationName;

        private int? zoneEntranceStationNumber;

        private int? zoneExitStationNumber;

        private bool? forwardDirection;

        private string vehicleId;

        private string ticketSerial;

        private string ticketNumber;

        private List<string> telemetry;

        private int? longTicketId;

        /// <summary>
        /// Guid.Empty counts as the default, so an id left unassigned is absent from the payload
        /// rather than sent as zeros.
        /// </summary>
        [DataMember(Name = "ClientOperationId", EmitDefaultValue = false)]
        public Guid ClientOperationId
        {
            get { return this.clientOperationId; }

            set { this.clientOperationId = value; }
        }

        /// <summary>
        /// An Amount of 0 is omitted, so it looks the same on the wire as an amount never set; the
        /// other plain int members behave identically.
        /// </summary>
        [DataMember(Name = "Amount", EmitDefaultValue = false)]
        public int Amount
        {
            get { return this.amount; }

            set { this.amount = value; }
        }

        [DataMember(Name = "FullPrice", EmitDefaultValue = false)]
        public int FullPrice
        {
            get { return this.fullPrice; }

            set { this.fullPrice = value; }
        }

        [DataMember(Name = "OrganizationId", EmitDefaultValue = false)]
        public int OrganizationId
        {
            get { return this.organizationId; }

            set { this.organizationId = value; }
        }

        [DataMember(Name = "ItineraryId", EmitDefaultValue = false)]
        public int ItineraryId
        {
            get { return this.itineraryId; }

            set { this.itineraryId = value; }
        }

        /// <summary>
        /// Only a null string is dropped; an empty string is not the default and is still written.
        /// </summary>
        [DataMember(Name = "ItineraryName", EmitDefaultValue = false)]
        public string ItineraryName
        {
            get { return this.itineraryName; }

            set { this.itineraryName = value; }
        }

        [DataMember(Name = "ItineraryType", EmitDefaultValue = false)]
        public int ItineraryType
        {
            get { return this.itineraryType; }

            set { this.itineraryType = value; }
        }

        [DataMember(Name = "RegionCode", EmitDefaultValue = false)]
        public int RegionCode
        {
            get { return this.regionCode; }

            set { this.regionCode = value; }
        }

        [DataMember(Name = "EntranceStationName", EmitDefaultValue = false)]
        public string EntranceStationName
        {
            get { return this.entranceStationName; }

            set { this.entranceStationName = value; }
        }

        [DataMember(Name = "ExitStationName", EmitDefaultValue = false)]
        public string ExitStationName
        {
            get { return this.exitStationName; }

            set { this.exitStationName = value; }
        }

        /// <summary>
        /// Nullable, so only null is skipped: a zone station number of 0 is still written, unlike
        /// the plain int members. With no Name given, the property name is used.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? ZoneEntranceStationNumber
        {
            get { return this.zoneEntranceStationNumber; }

            set { this.zoneEntranceStationNumber = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public int? ZoneExitStationNumber
        {
            get { return this.zoneExitStationNumber; }

            set { this.zoneExitStationNumber = value; }
        }

        /// <summary>
        /// Three states on the wire: null omits the member, while true and false are both written,
        /// because false is not the default of bool?.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? ForwardDirection
        {
            get { return this.forwardDirection; }

            set { this.forwardDirection = value; }
        }

        [DataMember(Name = "VehicleId", EmitDefaultValue = false)]
        public string VehicleId
        {
            get { return this.vehicleId; }

            set { this.vehicleId = value; }
        }

        [DataMember(Name = "TicketSerial", EmitDefaultValue = false)]
        public string TicketSerial
        {
            get { return this.ticketSerial; }

            set { this.ticketSerial = value; }
        }

        [DataMember(Name = "TicketNumber", EmitDefaultValue = false)]
        public string TicketNumber
        {
            get { return this.ticketNumber; }

            set { this.ticketNumber = value; }
        }

        /// <summary>
        /// Only a null list is skipped; an empty list is still written. The setter stores the
        /// caller's list reference, so later changes to that list show up here.
        /// </summary>
        [DataMember(Name = "Telemetry", EmitDefaultValue = false)]
        public List<string> Telemetry
        {
            get { return this.telemetry; }

            set { this.telemetry = value; }
        }

        /// <summary>
        /// As with the zone numbers, null is omitted but a LongTicketId of 0 is sent.
        /// </summary>
        [DataMember(Name = "LongTicketId", EmitDefaultValue = false)]
        public int? LongTicketId
        {
            get { return this.longTicketId; }

            set { this.longTicketId = value; }
        }
    }
}
