/*
 * Row type for PassRouteLinks, pairing one pass id with one route's RouteId.
 */
using SQLite;

namespace TransportMobileClient.Storage
{
	[TableAttribute(TableName)]
	public record PassRouteLink
	{
		public const string TableName = "PassRouteLinks";
		public int PassId { get; set; }
		public int RouteId { get; set; }
	}
}
