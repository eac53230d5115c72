/*
 * Reads routes from the SQLite table and hides any route whose MinDevVer is newer than the running
 * app, using the RouteVersionFilter extensions at the end. It decodes a route's ZoneInfo into zone
 * stops and per-stop tariffs for boarding and exit choices. UpdateAll takes a raw connection
 * rather than the async one, so SqliteRepository can run it inside its tariff-update transaction.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TransportMobileClient.Storage.Zones;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Storage
{
    public class RouteRepository : BaseRepository<Route>
    {
        /// <summary>
        /// Compared against each route's MinDevVer; routes that need a newer app are left out of
        /// the lookups and lists below.
        /// </summary>
        private readonly Version _appVersion;

        public RouteRepository(SqliteStorage storage, Version appVersion) : base(storage)
        {
            _appVersion = appVersion;
        }

        public async Task<Route> Get(RouteIdentity rid)
        {
            var route = await Table().Where(r => r.CarrierId == rid.CarrierId && r.RouteId == rid.RouteId)
                .FirstOrDefaultAsync();
            // An unsupported route comes back as null, just like a missing one, so callers cannot
            // tell the two cases apart.
            if (route == null || !route.IsSupported(_appVersion))
                return null;
            return route;
        }

        public async Task<IEnumerable<Route>> GetRoutesForManualSelection(int regionId)
        {
            // A regionId of zero or less means no region filter; only numbered top-level routes,
            // those without a parent, are listed.
            var dbRoutes = regionId > 0
                ? Table().Where(x => x.Number != null && x.ParentRouteId == null && x.RegionId == regionId)
                : Table().Where(x => x.Number != null && x.ParentRouteId == null);
            // Sorting happens in SQL before the version filter, and Where keeps that order, so the
            // result stays ordered by number and then letter.
            var routes = await dbRoutes.OrderBy(x => x.Number).ThenBy(x => x.Letter).ToArrayAsync();
            return routes
                .FilterSupported(_appVersion);
        }

        public async Task<IEnumerable<Route>> GetSubRoutesForManualSelection(RouteIdentity rid)
        {
            // Children of the given route under the same carrier; whether the parent route itself
            // is supported is not checked here.
            var routes = await Table()
                .Where(r => r.CarrierId == rid.CarrierId && r.ParentRouteId == rid.RouteId && r.Number != null)
                .OrderBy(x => x.Number).ThenBy(x => x.Letter)
                .ToArrayAsync();
            return routes.FilterSupported(_appVersion);
        }

        public async Task<List<ZoneStop>> GetInStops(RouteIdentity rid)
        {
            // A route without ZoneInfo is treated like a missing one and gives an empty list.
            var route = await Table().FirstOrDefaultAsync(r => r.CarrierId == rid.CarrierId && r.RouteId == rid.RouteId && r.ZoneInfo != null);
            if (route == null)
                return new List<ZoneStop>();

            var zt = ZoneTariffsSerializer.Deserialize(route.ZoneInfo);
            return zt.Stops;
        }

        /// <summary>
        /// Возвращает ЗП с которой производится посадка (<paramref name="inStopNumber"/>) плюс туда и обратно от нее в пределах <paramref name="rid"/>.<br/>
        /// Список параметров: номер ЗП, цена посадки, направление (false обратное, true прямое).
        /// Возвращает пустой список для <paramref name="rid"/> которого нет в БД или без ZoneInfo
        /// </summary>
        public async Task<List<ZoneOutStop>> GetOutStops(RouteIdentity rid, int inStopNumber)
        {
            var route = await Table().FirstOrDefaultAsync(r => r.CarrierId == rid.CarrierId && r.RouteId == rid.RouteId && r.ZoneInfo != null);
            if (route == null)
                return new List<ZoneOutStop>();

            var zt = ZoneTariffsSerializer.Deserialize(route.ZoneInfo);
            // ToDictionary throws on duplicate stop numbers, and the lookups below throw if
            // inStopNumber or a tariff stop is absent from Stops.
            var stops = zt.Stops.ToDictionary(x => x.Number);
            
            var result = new List<ZoneOutStop>();
            // Backward prices are added in reverse of their stored order, then the boarding stop,
            // then forward prices in stored order, giving one continuous run across the boarding
            // point.
            if (zt.Backward.TryGetTariffByStopNumber(inStopNumber, out var backward))
                result.AddRange(backward.RidePrices.AsEnumerable().Reverse().Select(
                    ip => new ZoneOutStop(stops[ip.StopNumber], ip.Price.KopeksToRubs(), false)));
            // The boarding stop itself is listed at zero price and marked as backward.
            result.Add(new ZoneOutStop(stops[inStopNumber], decimal.Zero, false));
            if (zt.Forward.TryGetTariffByStopNumber(inStopNumber, out var forward))
                result.AddRange(forward.RidePrices
                    .Select(ip => new ZoneOutStop(stops[ip.StopNumber], ip.Price.KopeksToRubs(), true)));
            return result;
        }

        /// <summary>true если в БД есть перевозчик с не 'paybysbp'</summary>
        public async Task<bool> HasEwalletCarrier(int regionId)
        {
            // A single route with PayBySbp false is enough to return true; a regionId of zero or
            // less searches every region.
            var route = regionId > 0
                ? await Table().FirstOrDefaultAsync(x => x.PayBySbp == false && x.RegionId == regionId)
                : await Table().FirstOrDefaultAsync(x => x.PayBySbp == false);
            return route != null;
        }

        public Task<List<int>> GetRegionIds()
        {
            // Raw SQL against the Routes table; each region id appears once, in ascending order.
            return Db.QueryScalarsAsync<int>("SELECT DISTINCT RegionId FROM Routes ORDER BY RegionId");
        }

        public static void UpdateAll(SQLiteConnection c, IEnumerable<Route> routes, CancellationToken cancel)
        {
            // Cancellation is checked before and after the delete; once InsertAll starts, it is
            // not interrupted by the token.
            cancel.ThrowIfCancellationRequested();
            // A full replacement: every existing row goes, and a null routes argument leaves the
            // table empty.
            c.DeleteAll<Route>();
            cancel.ThrowIfCancellationRequested();
            if (routes != null)
                c.InsertAll(routes, true);
        }
    }

    static class RouteVersionFilter
    {
        public static IEnumerable<Route> FilterSupported(this IEnumerable<Route> routes, Version appVersion) =>
            routes.Where(r => r.IsSupported(appVersion));

        /// <summary>
        /// A route without MinDevVer is always supported; for example, MinDevVer "2.5" hides the
        /// route from app 2.4.1 but not from 2.5.0.
        /// </summary>
        public static bool IsSupported(this Route r, Version appVersion) =>
            r.MinDevVer == null || appVersion >= ParseVersion(r.MinDevVer);

        /// <summary>
        /// An unparseable MinDevVer becomes 0.0.0, so it blocks almost no app version.
        /// </summary>
        private static Version ParseVersion(string versionStr) => Version.TryParse(versionStr, out var v)
            ? v
            : new Version(0, 0, 0);
    }
}
