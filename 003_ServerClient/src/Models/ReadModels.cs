/*
 * Defines the data shapes exchanged with the server: a ticket record that can't be changed after
 * it is built, request and response records for regions, replenishments and a link lookup, and the
 * item classes carried in the response arrays. The request and response records opt into
 * DataContract serialization, so only their members marked DataMember are carried, alongside
 * whatever their base types contribute. The item classes carry no attributes and rely on the
 * serializer's default handling of public properties.
 */
#nullable enable

using System;
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Init-only properties fix every value once the object is built, so a changed ticket is
    /// produced with a with-expression, and record equality compares all of these values.
    /// </summary>
    public record LongTicket
    {
        public int Id { get; init; }
        public DateTimeOffset DateAdded { get; init; }
        public int LongTicketTypeId { get; init; }
        public string? LongTicketTypeName { get; init; }
        public int ClientDeviceId { get; init; }
        public string? Serial { get; init; }
        public int Number { get; init; }
        public decimal PurchasePrice { get; init; }
        public int? RemainingTravelCount { get; init; }
        public int? MaxTravelCount { get; init; }
        public DateTimeOffset? EndDateTime { get; init; }
        public bool IsActive { get; init; }
        public DateTimeOffset? DateFirstUse { get; init; }
        public DateTimeOffset? DateLastUse { get; init; }
        public LongTicketPaymentStatus Status { get; init; }
        public DateTimeOffset LastStatusDateTime { get; init; }
        public string? ExternalSystemTransactionId { get; init; }
        public string? CheckURL { get; init; }
        public bool? CheckStatus { get; init; }
        public Guid? FiscalCheckId { get; init; }
        public string? FiscalCheckIdString { get; init; }
        public DateTimeOffset? FiscalizationDate { get; init; }
    }


    [DataContract]
    public record GetRegionsListResponse : ServerResponse
    {

        /// <summary>
        /// The array is nullable, so callers must check it for null before iterating.
        /// </summary>
        [DataMember]
        public RegionDTO[]? Regions { get; set; }
    }

    /// <summary>
    /// Without DataContract, DataContractSerializer includes each public read/write property of
    /// this class; adding the attribute would drop any member not marked DataMember.
    /// </summary>
    public class RegionDTO
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public bool HasLitepass { get; set; }
        public decimal BankCardComissionAmount { get; set; }
    }


    [DataContract]
    public record GetReplenishmentsRequest : BaseDeviceRequest
    {
        /// <summary>
        /// Nullable, so a request can leave this value unset; nothing here gives it a default.
        /// </summary>
        [DataMember]
        public int? FromId { get; set; }
    }
    [DataContract]
    public record GetReplenishmentsResponse : ServerResponse
    {
        [DataMember]
        public ReplenishmentDTO[]? Replenishments { get; set; }
    }

    /// <summary>
    /// Serialized by the same attribute-free default rules as RegionDTO.
    /// </summary>
    public class ReplenishmentDTO
    {
        public int Id { get; set; }
        public DateTimeOffset DateAdded { get; set; }
        public int ClientDeviceId { get; set; }
        public int Amount { get; set; }
        public string ClientId { get; set; }
        public string IdJoin { get; set; }
        public bool IsAutoReplenishment { get; set; }
        public string BankOperationId { get; set; }
        public string ExternalSystemTransactionId { get; set; }
        public ReplenishmentStatusDTO Status { get; set; }
        public DateTimeOffset LastStatusDateTime { get; set; }
        public string BankName { get; set; }
    }


    /// <summary>
    /// Only Link is added here; every other request field comes from StandartRequest.
    /// </summary>
    [DataContract]
    public record GetSbpLinkInfoRequest : StandartRequest
    {
        [DataMember]
        public string? Link { get; set; }
    }

}
