/*
 * Login payload that adds device details to the base device request; when DeviceData is null the
 * member is left out entirely.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record LoginRequest : BaseDeviceRequest
    {
        private DeviceData deviceData;

        [DataMember(Name = "DeviceData", EmitDefaultValue = false)]
        public DeviceData DeviceData
        {
            get { return this.deviceData; }

            set { this.deviceData = value; }
        }
    }
}
