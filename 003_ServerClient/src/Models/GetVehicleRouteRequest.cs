/*
 * Asks the server for a vehicle's route by carrier id and vehicle number; both members are written
 * even at their defaults, so a zero CarrierId still appears.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record GetVehicleRouteRequest : StandartRequest
    {
        private int carrierId;

        private string vehicleNumber;

        [DataMember]
        public int CarrierId
        {
            get { return this.carrierId; }

            set { this.carrierId = value; }
        }

        [DataMember]
        public string VehicleNumber
        {
            get { return this.vehicleNumber; }

            set { this.vehicleNumber = value; }
        }
    }
}
