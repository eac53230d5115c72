/*
 * Data contract of the phone's details; each member is written under the same name as its
 * property.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Сведения о телефоне, отправляемые при регистрации, входе и отправке лога
    /// </summary>
    [DataContract]
    public record DeviceData
    {
        /// <summary>
        /// With EmitDefaultValue false, a serializer that honours DataMember leaves out a member
        /// whose value is null instead of writing null; this holds for all five members.
        /// </summary>
        [DataMember(Name = "DeviceId", EmitDefaultValue = false)]
        public string DeviceId { get; set; }

        [DataMember(Name = "OSVersion", EmitDefaultValue = false)]
        public string OSVersion { get; set; }

        [DataMember(Name = "ScreenResolution", EmitDefaultValue = false)]
        public string ScreenResolution { get; set; }

        [DataMember(Name = "SoftwareVersion", EmitDefaultValue = false)]
        public string SoftwareVersion { get; set; }

        [DataMember(Name = "ModelName", EmitDefaultValue = false)]
        public string ModelName { get; set; }
    }
}
