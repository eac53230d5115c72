/*
 * Builds the long-tickets request from the phone number, tariffs version and device time, and
 * turns each returned LongTicket into a storage ActivePass through ActivePassMapper.ToStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Server.Client.Models;
using TransportMobileClient.Storage;

namespace TransportMobileClient.Services.Workers.ActivePasses
{
    internal static class ActivePassesWorkerMapper
    {
        public static GetLongTicketsRequest NewActivePassesRequest(
            string phoneNumber,
            int currentTariffsVersion,
            DateTimeOffset now)
        {
            return new GetLongTicketsRequest
            {
                PhoneNumber = phoneNumber,
                TariffsFileVersion = currentTariffsVersion,
                DeviceTime = now
            };
        }

        public static IEnumerable<ActivePass> MapToStoragePasses(
            this IEnumerable<LongTicket> tickets,
            string phoneNumber)
        {
            // Null input gives null, not an empty sequence; the mapping is lazy and runs only when
            // the result is enumerated.
            if (tickets == null)
                return null;
            return
                from x in tickets
                select ActivePassMapper.ToStorage(x, phoneNumber);
        }
    }
}
