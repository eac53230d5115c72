/*
 * SQLite row for one replenishment, keyed by Id and looked up by PhoneNumber.
 */
using System;
using SQLite;

namespace TransportMobileClient.Storage
{
	[TableAttribute("Replenishments")]
	public record Replenishment
	{
		[PrimaryKey]
		[NotNull]
		public int Id { get; set; }

		[NotNull]
		public string PhoneNumber { get; set; }

		[NotNull]
		public DateTimeOffset DateAdded { get; set; }

		[NotNull]
		public DateTimeOffset LastStatusDateTime { get; set; }

		[NotNull]
		public ReplenishmentStatus Status { get; set; }

		/// <summary>
		/// Holds rubles; the mapper converts from kopeks.
		/// </summary>
		[NotNull]
		public decimal Amount { get; set; }

		[NotNull]
		public bool IsAutoReplenishment { get; set; }

		/// <summary>
		/// BankName is the only column without NotNull, so it may be null.
		/// </summary>
		public string BankName { get; set; }
	}
}
