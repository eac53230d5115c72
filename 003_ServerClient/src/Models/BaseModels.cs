/*
 * Defines the records exchanged with the server. Device requests inherit the phone number, tariffs
 * file version, device time and signature from BaseDeviceRequest and add one field each, while
 * responses inherit an error code and description from the abstract BaseResponse. Every member has
 * an explicit DataMember name, so renaming a property leaves its wire name unchanged. Most members
 * set EmitDefaultValue to false, so a value equal to its type default is left out when serialized.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Server.Client.Models
{
    [DataContract]
    public record BaseRequest
    {
    }

    [DataContract]
    public record BaseDeviceRequest : BaseRequest
    {
        [DataMember(Name = "PhoneNumber", EmitDefaultValue = false)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Because EmitDefaultValue is false, a version of 0 is not written, and the receiver sees
        /// the member as absent rather than as 0. The same happens to DeviceTime when it is left at
        /// default(DateTimeOffset).
        /// </summary>
        [DataMember(Name ="TariffsFileVersion", EmitDefaultValue =false)]
        public int TariffsFileVersion { get; set; }

        [DataMember(Name="DeviceTime", EmitDefaultValue =false)]
        public DateTimeOffset DeviceTime { get; set; }

        [DataMember(Name="Signature", EmitDefaultValue = false)]
        public string Signature { get; set; }
    }

    [DataContract]
    public abstract record BaseResponse
    {
        /// <summary>
        /// An ErrorCode of 0 and a null ErrorDescription are both omitted, so a reader must treat a
        /// missing field as that default.
        /// </summary>
        [DataMember(Name = "ErrorCode", EmitDefaultValue = false)]
        public int ErrorCode { get; set; }

        [DataMember(Name = "ErrorDescription", EmitDefaultValue = false)]
        public string ErrorDescription { get; set; }
    }

    [DataContract]
    public record ConfirmRegistrationRequest : BaseDeviceRequest
    {
        [DataMember(Name = "ConfirmationCode", EmitDefaultValue = false)]
        public string ConfirmationCode { get; set; }
    }

    [DataContract]
    public record CheckIfPaymentExistsRequest : BaseDeviceRequest
    {
        [DataMember(Name = "ClientOperationId", EmitDefaultValue = false)]
        public Guid ClientOperationId { get; set; }
    }

    [DataContract]
    public record CheckIfPaymentExistsResponse : BaseResponse
    {
        /// <summary>
        /// This is the only member with EmitDefaultValue set to true, so false is still written and
        /// the answer is always explicit. IsDeviceBlocked at false, by contrast, is omitted.
        /// </summary>
        [DataMember(Name = "PaymentExists", EmitDefaultValue = true )]
        public bool PaymentExists { get; set; }

        [DataMember(Name = "ServerTicketTime", EmitDefaultValue = false)]
        public DateTimeOffset ServerTicketTime { get; set; }

        [DataMember(Name = "TicketId", EmitDefaultValue = false)]
        public string TicketId { get; set; }

        [DataMember(Name = "PictureId", EmitDefaultValue = false)]
        public string PictureId { get; set; }

        [DataMember(Name = "PictureColorId", EmitDefaultValue = false)]
        public string PictureColorId { get; set; }

        [DataMember(Name = "IsDeviceBlocked", EmitDefaultValue = false)]
        public bool IsDeviceBlocked { get; set; }

        [DataMember(Name = "CurrentClientSoftwareVersion", EmitDefaultValue = false)]
        public int CurrentClientSoftwareVersion { get; set; }

        [DataMember(Name = "MinimumAllowedClientSoftwareVersion", EmitDefaultValue = false)]
        public int MinimumAllowedClientSoftwareVersion { get; set; }

        [DataMember(Name = "ServerTariffsFileVersion", EmitDefaultValue = false)]
        public int ServerTariffsFileVersion { get; set; }

        [DataMember(Name = "CheckURL", EmitDefaultValue = false)]
        public string CheckURL { get; set; }

    }

    /// <summary>
    /// The DataContract of the base records applies here too, so the message needs its DataMember.
    /// </summary>
    public record CloseAccountRequest : BaseDeviceRequest
    {
        [DataMember(Name = "MessageFromUser", EmitDefaultValue = false)]
        public string MessageFromUser { get; set; }
    }
}
