/*
 * SQLite row for one route run by a carrier in a region. Id is an auto-increment local key, kept
 * apart from RouteId. PassRouteLinks and GetIdentity use RouteId, not Id.
 */
using System;
using SQLite;

namespace TransportMobileClient.Storage
{
	[TableAttribute(TableName)]
	public record Route
	{
		public const string TableName = "Routes";

		[PrimaryKey]
		[AutoIncrement]
		public long Id { get; set; }

		[NotNull]
		public int RegionId { get; set; }

		[NotNull]
		public int CarrierId { get; set; }

		[NotNull]
		public string CarrierName { get; set; }

		[NotNull]
		public int RouteId { get; set; }

		[NotNull]
		public string Name { get; set; }

		[NotNull]
		public DateTimeOffset DateStart { get; set; }

		[NotNull]
		public DateTimeOffset DateEnd { get; set; }

		[NotNull]
		public decimal Price { get; set; }

		[NotNull]
		public int Category { get; set; }

		[NotNull]
		public int Type { get; set; }
		
		/// <summary>
		/// A null ZoneInfo makes HasZones false.
		/// </summary>
		public string ZoneInfo { get; set; }
		public int? Number { get; set; }
		public string Letter { get; set; }
		public string MinDevVer { get; set; }
		public bool PayBySbp { get; set; }
		public bool SubTripRequire { get; set; }
		public bool SubTripAskOnline { get; set; }
		public int? ParentRouteId { get; set; }

		/// <summary>
		/// Ignore keeps these computed properties out of the table. IsSubRoute is true whenever
		/// ParentRouteId has a value.
		/// </summary>
		[Ignore]
		public bool IsSubRoute => ParentRouteId.HasValue;

		[Ignore]
		public bool HasZones => ZoneInfo != null;

		/// <summary>
		/// Identity pairs CarrierId with RouteId, not the local Id.
		/// </summary>
		public RouteIdentity GetIdentity() => new(CarrierId, RouteId);
	}
}
