/*
 * Builds the StandartRequest for active SBP subscriptions from the phone number, tariffs version
 * and device time. It also turns the carrier ids the server returns into ActiveSbpSubscription
 * rows, one per id, each tagged with that phone number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Server.Client.Models;
using TransportMobileClient.Storage;

namespace TransportMobileClient.Services.Workers.ActiveSbpSubscriptions
{
    internal static class ActiveSbpSubscriptionsWorkerMapper
    {
        public static StandartRequest NewActiveSbpSubscriptionsRequest(
            string phoneNumber,
            int currentTariffsVersion,
            DateTimeOffset now)
        {
            return new StandartRequest
            {
                PhoneNumber = phoneNumber,
                TariffsFileVersion = currentTariffsVersion,
                DeviceTime = now
            };
        }

        public static IEnumerable<ActiveSbpSubscription> MapToStorageActiveSbpSubscription(
            this IEnumerable<int> carrierIds,
            string phoneNumber)
        {
            // Null input gives null rather than an empty sequence; rows are created lazily, so ids
            // [3, 7] become two rows only when enumerated.
            if (carrierIds == null)
                return null;
            return from x in carrierIds
                   select new ActiveSbpSubscription
                   {
                       PhoneNumber = phoneNumber,
                       CarrierId = x
                   };
        }
    }
}
