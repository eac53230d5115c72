/*
 * Builds a fixed sample TransportData with two trips, creating new objects on each Create call.
 * Both trips share region 46, carrier 42 and a validity window at UTC+3.
 */
using System;
using Server.Client.Models.DirectPayment;

namespace Server.Client.Models.Data
{
    public static class TransportDemoData
    {
        public static TransportData Create()
        {
            var trips = new[]
            {
                new Trip
                {
                    // Only this trip sets Price, and the second leaves the nullable Price null.
                    // Ids run 2 then 1, so array order does not follow Id.
                    Price = 700,
                    Id = 2,
                    RegionId = 46,
                    CarrierId = 42,
                    CarrierName = "42",
                    Name = "№303Б Автовокзал - Битцевский парк",
                    DateStart = new DateTimeOffset(2017, 3, 1, 0, 0, 0, TimeSpan.FromHours(3)),
                    DateFinish = new DateTimeOffset(2019, 12, 31, 23, 59, 59, TimeSpan.FromHours(3)),
                    Category = RouteCategories.Circle,
                    Type = RouteTypes.Const
                },
                new Trip
                {
                    Id = 1,
                    RegionId = 46,
                    CarrierId = 42,
                    CarrierName = "42",
                    Name = "101",
                    DateStart = new DateTimeOffset(2017, 3, 1, 0, 0, 0, TimeSpan.FromHours(3)),
                    DateFinish = new DateTimeOffset(2019, 12, 31, 23, 59, 59, TimeSpan.FromHours(3)),
                    Category = RouteCategories.ToBack,
                    Type = RouteTypes.Zone
                }
            };

            // Only Trips is filled. Every other array, V2 and V3 included, stays null.
            return new TransportData
            {
                Trips = trips,
            };
        }
    }
}
