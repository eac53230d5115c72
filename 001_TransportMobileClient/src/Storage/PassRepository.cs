/*
 * Keeps passes and their route links in SQLite and answers lookups over them. UpdateAll replaces
 * both tables wholesale on a connection the caller supplies: passes first, then links. Each table
 * is cleared and then refilled, and cancellation is checked before the delete and again before the
 * inserts. Instance queries run through the base repository's table and connection. ByRoute and
 * AllowedRoutes join through PassRouteLinks on the route's RouteId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server.Client.Models;
using SQLite;
using static TransportMobileClient.Storage.PassRepository;

namespace TransportMobileClient.Storage
{
	public class PassRepository : BaseRepository<Pass>
	{
		public PassRepository(SqliteStorage storage) : base(storage)
		{
		}

		public static void UpdateAll(SQLiteConnection c, IEnumerable<Pass> passes, IEnumerable<PassRouteLink> links,
			CancellationToken cancel)
		{
			UpdatePasses(c, passes, cancel);
			UpdatePassRouteLinks(c, links, cancel);
		}

		private static void UpdatePasses(SQLiteConnection c, IEnumerable<Pass> passes, CancellationToken cancel)
		{
			cancel.ThrowIfCancellationRequested();

			// Cancelling after this delete but before the inserts leaves the table empty.
			c.DeleteAll<Pass>();

			cancel.ThrowIfCancellationRequested();

			// A null list simply leaves Pass empty.
			if (passes != null)
				c.InsertAll(passes);
		}

		private static void UpdatePassRouteLinks(SQLiteConnection c, IEnumerable<PassRouteLink> links, CancellationToken cancel)
		{
			cancel.ThrowIfCancellationRequested();

			c.DeleteAll<PassRouteLink>();

			cancel.ThrowIfCancellationRequested();

			if (links == null)
				return;

			foreach (PassRouteLink link in links)
			{
				c.InsertOrReplace(link);
			}
		}

		public Task<Pass> ById(int id) => Table().FirstOrDefaultAsync(x => x.Id == id);

		/// <summary>
		/// Passes come back highest Priority first, with ties broken by ascending Id, the same
		/// order All uses.
		/// </summary>
		public Task<List<Pass>> ByRoute(int routeId) =>
			Db.QueryAsync<Pass>(
				$"SELECT * FROM Passes P INNER JOIN PassRouteLinks L ON P.Id=L.PassId WHERE L.RouteId=? ORDER BY P.Priority DESC, P.Id", routeId);

		/// <summary>
		/// Ordering is by the route's local Id, so the first row is the linked route with the
		/// lowest Id.
		/// </summary>
		public Task<List<Route>> AllowedRoutes(int passId) =>
			Db.QueryAsync<Route>(
				$"SELECT * FROM Routes R INNER JOIN PassRouteLinks L ON R.RouteId=L.RouteId WHERE L.PassId=? ORDER BY Id", passId);

		public Task<List<Pass>> All() => Table().OrderByDescending(x => x.Priority).ThenBy(x => x.Id).ToListAsync();
	}

	internal static class PassRepositoryExtensions
	{
		public static async Task<string> GetOrgNameForBuyingPassWithoutSelectedRoute(this PassRepository rep,
			int buyingPassId)
		{
			var allowedRoutes = await rep.AllowedRoutes(buyingPassId);
			// A pass with no linked routes yields null here, and so a null name.
			var firstRoute = allowedRoutes.FirstOrDefault();
			return firstRoute?.CarrierName;
		}
	}
}
