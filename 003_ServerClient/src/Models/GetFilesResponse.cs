/*
 * Response record that adds a tariffs file, version numbers and a device-block flag to the fields
 * inherited from BaseResponse, mapped to serialized names through DataContract attributes.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record GetFilesResponse : BaseResponse
    {
        [DataMember(Name = "TariffsFile", EmitDefaultValue = false)]
        public string? TariffsFile { get; set; }

        /// <summary>
        /// Because the type is bool?, only null is omitted, while false is still written.
        /// </summary>
        [DataMember(Name = "IsDeviceBlocked", EmitDefaultValue = false)]
        public bool? IsDeviceBlocked { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a version of 0 is left out of the serialized output instead
        /// of being written.
        /// </summary>
        [DataMember(Name = "CurrentClientSoftwareVersion", EmitDefaultValue = false)]
        public int CurrentClientSoftwareVersion { get; set; }

        [DataMember(Name = "MinimumAllowedClientSoftwareVersion", EmitDefaultValue = false)]
        public int MinimumAllowedClientSoftwareVersion { get; set; }

        [DataMember(Name = "ServerTariffsFileVersion", EmitDefaultValue = false)]
        public int ServerTariffsFileVersion { get; set; }
    }
}
