/*
 * Defines the SQLite row for a locally cached pass and the mapping that builds it from a
 * server-side LongTicket. ToStorage copies each ticket field one to one, adds the phone number
 * that the ticket does not carry, and converts the payment status, so the result can go straight
 * into a bulk insert.
 */
using Server.Client.Models;
using SQLite;
using System;

namespace TransportMobileClient.Storage
{
    /// <summary>
    /// The table name here must match TableName below, because the attribute uses its own literal
    /// rather than the constant, so renaming one means renaming both.
    /// </summary>
    [Table("ActivePasses")]
    public record ActivePass
    {
        public const string TableName = "ActivePasses";

        /// <summary>
        /// Id is copied from the server ticket rather than generated locally, so inserting two
        /// tickets with the same Id violates the primary key.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        [NotNull]
        public DateTimeOffset DateAdded { get; set; }

        [NotNull]
        public int LongTicketTypeId { get; set; }

        [NotNull]
        public string LongTicketTypeName { get; set; }

        [NotNull]
        public int ClientDeviceId { get; set; }

        [NotNull]
        public string PhoneNumber { get; set; }

        [NotNull]
        public string Serial { get; set; }

        [NotNull]
        public int Number { get; set; }

        [NotNull]
        public decimal PurchasePrice { get; set; }

        /// <summary>
        /// The travel counts and the dates below are nullable and carry no NotNull, so a pass may
        /// lack any of them; the overlap query skips passes whose EndDateTime is null.
        /// </summary>
        public int? RemainingTravelCount { get; set; }

        public int? MaxTravelCount { get; set; }

        public DateTimeOffset? EndDateTime { get; set; }

        public DateTimeOffset? DateFirstUse { get; set; }

        public DateTimeOffset? DateLastUse { get; set; }

        public PassPaymentStatus Status { get; set; }

        [NotNull]
        public DateTimeOffset LastStatusDateTime { get; set; }

        public string? ExternalSystemTransactionId { get; set; }

        public string? CheckURL { get; set; }

        public bool? CheckStatus { get; set; }

        public Guid? FiscalCheckId { get; set; }

        public string? FiscalCheckIdString { get; set; }

        public DateTimeOffset? FiscalizationDate { get; set; }
    }

    static class ActivePassMapper
    {
        /// <summary>
        /// The phone number is passed in separately because the stored rows are later filtered and
        /// counted by it.
        /// </summary>
        public static ActivePass ToStorage(this LongTicket t, string phoneNumber)
            => new()
            {
                Id = t.Id,
                DateAdded = t.DateAdded,
                LongTicketTypeId = t.LongTicketTypeId,
                LongTicketTypeName = t.LongTicketTypeName,
                LastStatusDateTime = t.LastStatusDateTime,
                ClientDeviceId = t.ClientDeviceId,
                PhoneNumber = phoneNumber,
                Serial = t.Serial,
                Number = t.Number,
                PurchasePrice = t.PurchasePrice,
                RemainingTravelCount = t.RemainingTravelCount,
                MaxTravelCount = t.MaxTravelCount,
                EndDateTime = t.EndDateTime,
                DateFirstUse = t.DateFirstUse,
                DateLastUse = t.DateLastUse,
                Status = t.Status.ToStorage(),
                ExternalSystemTransactionId = t.ExternalSystemTransactionId,
                CheckURL = t.CheckURL,
                CheckStatus = t.CheckStatus,
                FiscalCheckId = t.FiscalCheckId,
                FiscalCheckIdString = t.FiscalCheckIdString,
                FiscalizationDate = t.FiscalizationDate,
            };

        /// <summary>
        /// This is a plain numeric cast, so each status keeps its integer value, and the two enums
        /// must use matching numbers for a member to keep its meaning.
        /// </summary>
        public static PassPaymentStatus ToStorage(this LongTicketPaymentStatus s) => (PassPaymentStatus)s;
    }
}
