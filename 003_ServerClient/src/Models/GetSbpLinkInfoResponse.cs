using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Wire model for the fast-payment link lookup; every member is emitted even at its default, so
    /// a zero id still appears in the payload (a null string does not: nulls are not written).
    /// </summary>
    [DataContract]
    public record GetSbpLinkInfoResponse : ServerResponse
    {
        private int linkOrderNumber;

        private int carrierNeroId;

        private string carrierInn;

        private int routeId;

        /// <summary>
        /// Nullable so an absent sub-route can be told apart from an id of zero.
        /// </summary>
        private int? subRouteId;

        private string vehicleNumber;

        private int regionCode;

        /// <summary>
        /// No Name given, so the serialized member name is the property name; renaming the property
        /// changes the wire contract.
        /// </summary>
        [DataMember]
        public int LinkOrderNumber
        {
            get { return this.linkOrderNumber; }

            set { this.linkOrderNumber = value; }
        }

        [DataMember]
        public int CarrierNeroId
        {
            get { return this.carrierNeroId; }

            set { this.carrierNeroId = value; }
        }

        [DataMember]
        public string CarrierInn
        {
            get { return this.carrierInn; }

            set { this.carrierInn = value; }
        }

        [DataMember]
        public int RouteId
        {
            get { return this.routeId; }

            set { this.routeId = value; }
        }

        [DataMember]
        public int? SubRouteId
        {
            get { return this.subRouteId; }

            set { this.subRouteId = value; }
        }

        [DataMember]
        public string VehicleNumber
        {
            get { return this.vehicleNumber; }

            set { this.vehicleNumber = value; }
        }

        [DataMember]
        public int RegionCode
        {
            get { return this.regionCode; }

            set { this.regionCode = value; }
        }
    }
}
