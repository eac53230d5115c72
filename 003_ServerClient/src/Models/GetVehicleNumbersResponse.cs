/*
 * Carries the vehicle numbers returned by the server; a null array is left out of the payload,
 * while an empty array is still written.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record GetVehicleNumbersResponse : BaseResponse
    {
        private string[] vehicleNumbers;

        [DataMember(Name = "VehicleNumbers", EmitDefaultValue = false)]
        public string[] VehicleNumbers
        {
            get { return this.vehicleNumbers; }

            set { this.vehicleNumbers = value; }
        }
    }
}
