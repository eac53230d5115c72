/*
 * Maps one ticket row of the SQLite "Tickets" table and adds read-only flags derived from its
 * stored columns, plus two display helpers. The flags sort a ticket by whether it carries a pass
 * (PassId, ActivePassId), whether the server has assigned it a ServerId, and its State. Because
 * the flags are computed on each read, changing a setter changes them at once. The helpers shorten
 * the route name and hide part of the serial number.
 */
#nullable enable

using System;
using System.Text;
using SQLite;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Storage
{
    [Table("Tickets")]
    public record Ticket
    {
        /// <summary>
        /// SQLite fills this in on insert, so new tickets can be saved with the default zero.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        [NotNull]
        public int RegionId { get; set; }
        [NotNull]
        public int CarrierId { get; set; }
        [NotNull]
        public int RouteId { get; set; }
        [NotNull]
        public Guid TransactionId { get; set; }
        [NotNull]
        public string RouteName { get; set; }
        [NotNull]
        public string PhoneNumber { get; set; }
        [NotNull]
        public string SerialNumber { get; set; }
        [NotNull]
        public int OrderNumber { get; set; }
        [NotNull]
        public string OrganizationName { get; set; }
        /// <summary>
        /// Columns without NotNull may be stored as null.
        /// </summary>
        public int? TransportType { get; set; }
        [NotNull]
        public int RouteType { get; set; }
        [NotNull]
        public DateTimeOffset DateStart { get; set; }
        [NotNull]
        public decimal Price { get; set; }
        public string? StartBusStop { get; set; }
        public string? EndBusStop { get; set; }
        public int? InStopNumber { get; set; }
        public int? OutStopNumber { get; set; }
        public bool? IsForwardDirection { get; set; }
        [NotNull]
        public string VehicleId { get; set; }
        [NotNull]
        public string WalletNumber { get; set; }
        [NotNull]
        public int State { get; set; }
        public string? ServerId { get; set; }
        public string? PictureId { get; set; }
        public string? PictureColorId { get; set; }
        public DateTimeOffset? ServerTime { get; set; }
        public string? CheckUrl { get; set; }
        public int? PassId { get; set; }
        public int? ActivePassId { get; set; }
        public DateTimeOffset? ExpectedTicketStartDateTime { get; set; }
        public bool IsDirectPayment { get; set; }
        public int? DirectPaymentId { get; set; }
        public string? GateUrl { get; set; }

        /// <summary>
        /// Whether PassId is set decides whether a ticket is short or long, so exactly one of these
        /// two flags is true.
        /// </summary>
        public bool IsShort => !PassId.HasValue;
        public bool IsLong => PassId.HasValue;
        /// <summary>
        /// A long ticket with no ActivePassId is one being bought; with an ActivePassId it is paid
        /// through an existing pass.
        /// </summary>
        public bool IsPassForBuying => IsLong && !ActivePassId.HasValue;
        public bool IsPassForPayment => IsLong && ActivePassId.HasValue;
        /// <summary>
        /// A cancelled ticket never counts as processing, even when it has no ServerId yet.
        /// </summary>
        public bool IsProcessing => !IsCancelled && ServerId.IsNullOrEmpty();
        public bool IsCancelled => State == TicketState.Cancelled;
        public bool IsCancellationRequested => State == TicketState.CancellationRequested;

        /// <summary>
        /// Only the part before the first space is kept: "№12 Main Street" gives "№12". A name
        /// without a space is returned whole, and a name not starting with "№" is returned
        /// unchanged.
        /// </summary>
        public string GetRouteNumberOrFullName() =>
            RouteName switch
            {
                null => string.Empty,
                /* The full name of the route contains its number separated from the name by a space.
                 * If it starts with the number sign, we try split the string by space and take first part. */
                { } when RouteName.StartsWith("№") => RouteName.Split(new[] { ' ' }, 2)[0],
                _ => RouteName
            };

        /// <summary>
        /// Replaces the characters at positions 6 and 7: "123456789" becomes "123456**9". Serials
        /// of seven characters or fewer are shown unmasked.
        /// </summary>
        public string GetMaskedSerialNumber() =>
            SerialNumber.Length switch
            {
                > 7 => new StringBuilder(SerialNumber) { [6] = '*', [7] = '*' }.ToString(),
                _ => SerialNumber
            };
    }
}
