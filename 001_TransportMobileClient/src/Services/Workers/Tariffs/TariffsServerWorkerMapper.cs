/*
 * Turns server tariff data into storage rows and builds the requests used to fetch that data. The
 * files and login request builders stamp the phone number, current tariffs version and device
 * time. Routes, passes and pass-to-route links each arrive as three optional lists. Each mapper
 * joins whichever lists are present and returns null when none of them yields an item. Every trip
 * becomes a route for itself followed by one route per sub-trip, and a sub-trip borrows any parent
 * values it lacks. Zone tariffs are converted to storage objects and kept serialized in ZoneInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Server.Client.Models;
using Server.Client.Models.Data;
using TransportMobileClient.Storage;
using TransportMobileClient.Storage.Zones;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.Tariffs
{
    internal static class TariffsServerWorkerMapper
    {
        public static GetFilesRequest NewFilesRequest(
            string phoneNumber,
            int currentTariffsVersion,
            DateTimeOffset now)
        {
            // The same version is written into both TariffsFileVersion and CurrentVersion.
            return new GetFilesRequest
            {
                PhoneNumber = phoneNumber,
                TariffsFileVersion = currentTariffsVersion,
                CurrentVersion = currentTariffsVersion,
                DeviceTime = now
            };
        }

        /// <summary>
        /// Like the files request, but it also carries the device data and has no CurrentVersion.
        /// </summary>
        public static LoginRequest NewLoginRequest(
            string phoneNumber,
            int currentTariffsVersion,
            DeviceData deviceData,
            DateTimeOffset now)
        {
            return new LoginRequest
            {
                PhoneNumber = phoneNumber,
                TariffsFileVersion = currentTariffsVersion,
                DeviceData = deviceData,
                DeviceTime = now
            };
        }

        public static IEnumerable<Route> MapToStorageRoutes(
            IEnumerable<Trip> trips,
            IEnumerable<Trip> tripsV2,
            IEnumerable<Trip> tripsV3)
        {
            // Starts empty so that any of the three lists may be null; the lists are appended in
            // the order trips, V2, V3. The result is lazy: Any maps up to the first route, and
            // each later enumeration maps again.
            var result = Enumerable.Empty<Route>();
            if (trips != null)
                result = result.Concat(trips.SelectMany(ToMultipleRoutes));
            if (tripsV2 != null)
                result = result.Concat(tripsV2.SelectMany(ToMultipleRoutes));
            if (tripsV3 != null)
                result = result.Concat(tripsV3.SelectMany(ToMultipleRoutes));
            // An empty outcome is returned as null, not as an empty sequence.
            if (!result.Any())
                return null;
            return result;
        }

        /// <summary>
        /// A trip with two sub-trips yields three routes: the trip first, then its sub-trips in
        /// their own order, each with ParentRouteId set to the trip's Id.
        /// </summary>
        private static IEnumerable<Route> ToMultipleRoutes(Trip trip)
        {
            yield return ToRoute(trip);
            foreach (var subTrip in trip.SubTrips)
                yield return ToSubRoute(subTrip, trip);
        }

        /// <summary>
        /// A missing Price becomes 0 before KopeksToRubs; ZoneInfo stays null when the trip has no
        /// Zones.
        /// </summary>
        private static Route ToRoute(this Trip x)
        {
            return new Route
            {
                RouteId = x.Id,
                Type = x.Type,
                Price = x.Price.GetValueOrDefault().KopeksToRubs(),
                Category = x.Category,
                RegionId = x.RegionId,
                CarrierId = x.CarrierId,
                CarrierName = x.CarrierName,
                DateStart = x.DateStart,
                DateEnd = x.DateFinish,
                Name = x.Name,
                Number = x.RouteNumberNumericPart,
                Letter = x.RouteNumberLetterPart,
                ZoneInfo = x.Zones?.ToStorage() is ZoneTariffs zones ? ZoneTariffsSerializer.Serialize(zones) : null,
                MinDevVer = x.MinDevVer,
                PayBySbp = x.PayBySbp,
                SubTripRequire = x.SubTripRequire,
                SubTripAskOnline = x.SubTripAskOnline,
            };
        }

        /// <summary>
        /// The sub-trip's own values win where present. Price, start date and end date fall back to
        /// the parent when null, so a sub-trip with no price under a parent priced 5000 takes 5000
        /// before conversion. Name, number, letter and zones come only from the sub-trip, and every
        /// other field is copied from the parent.
        /// </summary>
        private static Route ToSubRoute(this SubTrip x, Trip parentTrip)
        {
            return new Route
            {
                RouteId = x.Id,
                ParentRouteId = parentTrip.Id,
                Type = parentTrip.Type,
                Price = (x.Price ?? parentTrip.Price).GetValueOrDefault().KopeksToRubs(),
                Category = parentTrip.Category,
                RegionId = parentTrip.RegionId,
                CarrierId = parentTrip.CarrierId,
                CarrierName = parentTrip.CarrierName,
                DateStart = x.DateStart ?? parentTrip.DateStart,
                DateEnd = x.DateFinish ?? parentTrip.DateFinish,
                Name = x.Name,
                Number = x.RouteNumberNumericPart,
                Letter = x.RouteNumberLetterPart,
                ZoneInfo = x.Zones?.ToStorage() is ZoneTariffs zones ? ZoneTariffsSerializer.Serialize(zones) : null,
                MinDevVer = parentTrip.MinDevVer,
                PayBySbp = parentTrip.PayBySbp,
                SubTripRequire = parentTrip.SubTripRequire,
                SubTripAskOnline = parentTrip.SubTripAskOnline,
            };
        }

        /// <summary>
        /// Each server stop becomes a ZoneStop with its number, name and skip flags; the forward
        /// and backward direction tariffs are converted separately.
        /// </summary>
        private static ZoneTariffs ToStorage(this ServerZoneTariffs serverTariffs)
        {
            return new ZoneTariffs
            {
                Stops = serverTariffs.Stops.Select(x => new ZoneStop(x.Number, x.Name)
                {
                    SkipForward = x.SkipForward,
                    SkipBackward = x.SkipBackWard
                }).ToList(),
                Forward = ToStorage(serverTariffs.TariffForward),
                Backward = ToStorage(serverTariffs.TariffBackWard),
            };
        }

        /// <summary>
        /// One StopTariff per server entry, each holding ZoneRidePrice pairs of stop number and
        /// price; the prices are copied as received, without the KopeksToRubs step used for routes
        /// and passes.
        /// </summary>
        private static ZoneDirectionTariff ToStorage(this ServerZoneDirectionTariff tariff)
        {
            return new ZoneDirectionTariff
            {
                Tariffs = tariff.Tariffs.Select(x => new StopTariff
                {
                    StopNumber = x.StopNumber,
                    RidePrices = x.RidePrices.Select(y => new ZoneRidePrice(y.StopNumber, y.Price)).ToList()
                }).ToList(),
            };
        }

        public static IEnumerable<Pass> MapToStoragePasses(
            IEnumerable<LongTicketType> tickets,
            IEnumerable<LongTicketType> ticketsV2,
            IEnumerable<LongTicketType> ticketsV3)
        {
            // Here the first list replaces the empty seed rather than being appended to it, which
            // gives the same sequence; null lists are skipped, and null is returned when no pass
            // results.
            var result = Enumerable.Empty<Pass>();
            if (tickets != null)
                result = tickets.Select(NewPass);
            if (ticketsV2 != null)
                result = result.Concat(ticketsV2.Select(NewPass));
            if (ticketsV3 != null)
                result = result.Concat(ticketsV3.Select(NewPass));
            if (!result.Any())
                return null;
            return result;
        }

        /// <summary>
        /// OrganizationId is stored as CarrierId and Price goes through KopeksToRubs; the other
        /// fields are copied one to one.
        /// </summary>
        private static Pass NewPass(LongTicketType x)
        {
            return new Pass
            {
                Id = x.Id,
                DateAdded = x.DateAdded,
                CarrierId = x.OrganizationId,
                Name = x.Name,
                Description = x.Description,
                ExtendedDescription = x.ExtendedDescription,
                Price = x.Price.KopeksToRubs(),
                IsByCount = x.IsByCount,
                TravelCount = x.TravelCount,
                IsByDate = x.IsByDate,
                DayCount = x.DayCount,
                Priority = x.Priority,
                PropertiesAlgorithm = x.PropertiesAlgorithm,
                IsDelayedActivation = x.IsDelayedActivation,
                MinutesAfterActivation = x.MinutesAfterActivation,
                MinDevVer = x.MinDevVer,
                PayBySbp = x.PayBySbp,
                SubTripRequire = x.SubTripRequire,
            };
        }

        /// <summary>
        /// Uses the same merge as passes: present lists are appended in order, and null is returned
        /// when none yields a link.
        /// </summary>
        public static IEnumerable<PassRouteLink> MapToStoragePassRouteLinks(
            IEnumerable<LongTicketTypeToRouteBinding> bindings,
            IEnumerable<LongTicketTypeToRouteBinding> bindingsV2,
            IEnumerable<LongTicketTypeToRouteBinding> bindingsV3)
        {
            var result = Enumerable.Empty<PassRouteLink>();
            if (bindings != null)
                result = bindings.Select(NewPassRouteLink);
            if (bindingsV2 != null)
                result = result.Concat(bindingsV2.Select(NewPassRouteLink));
            if (bindingsV3 != null)
                result = result.Concat(bindingsV3.Select(NewPassRouteLink));
            if (!result.Any())
                return null;
            return result;
        }

        /// <summary>
        /// LongTicketTypeId becomes PassId and RouteFileId becomes RouteId, linking each pass to
        /// one route.
        /// </summary>
        private static PassRouteLink NewPassRouteLink(LongTicketTypeToRouteBinding x)
        {
            return new PassRouteLink
            {
                PassId = x.LongTicketTypeId,
                RouteId = x.RouteFileId
            };
        }
    }
}
