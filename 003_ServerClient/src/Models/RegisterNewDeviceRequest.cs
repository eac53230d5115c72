/*
 * Device registration request: adds a public key and device data to the fields inherited from
 * BaseDeviceRequest.
 */
namespace Server.Client.Models
{
	using System.Runtime.Serialization;

	[DataContract]
	public record RegisterNewDeviceRequest : BaseDeviceRequest
	{
		/// <summary>
		/// With EmitDefaultValue false, an unset (null) value is left out of the serialized
		/// message.
		/// </summary>
		[DataMember(Name = "PublicKey", EmitDefaultValue = false)]
		public string PublicKey { get; set; }

		[DataMember(Name = "DeviceData", EmitDefaultValue = false)]
		public DeviceData DeviceData { get; set; }
	}
}
