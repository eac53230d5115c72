/*
 * Record for one route trip: price, ids, carrier, name, validity window, category and type codes,
 * zone tariffs, route number parts and sub-trip options.
 */
using System;
using System.Collections.Generic;

namespace Server.Client.Models.Data
{
    public record Trip
    {
        public int? Price { get; set; }
        public int Id { get; set; }
        public int RegionId { get; set; }
        public int CarrierId { get; set; }
        public string CarrierName { get; set; }
        public string Name { get; set; }
        public DateTimeOffset DateStart { get; set; }
        public DateTimeOffset DateFinish { get; set; }
        /// <summary>
        /// Category and Type are plain ints, which TransportDemoData fills from RouteCategories and
        /// RouteTypes values.
        /// </summary>
        public int Category { get; set; }
        public int Type { get; set; }
        public ServerZoneTariffs Zones { get; set; }
        public int RouteNumberNumericPart { get; set; }
        public string RouteNumberLetterPart { get; set; }
        public string MinDevVer { get; set; }
        public bool PayBySbp { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless assigned null.
        /// </summary>
        public List<SubTrip> SubTrips { get; set; } = new();
        public bool SubTripRequire { get; set; }
        public bool SubTripAskOnline { get; set; }
    }
}
