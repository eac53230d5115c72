/*
 * Defines zone tariff data and its JSON form. A direction tariff holds one tariff per stop, and
 * each of these lists prices keyed by stop number. ZoneTariffsSerializer converts ZoneTariffs to
 * and from JSON with one shared settings object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TransportMobileClient.Storage.Zones
{
    public record ZoneStop(int Number, string Name)
    {
        public bool? SkipForward { get; set; }
        public bool? SkipBackward { get; set; }
    }


    public class ZoneDirectionTariff
    {
        public List<StopTariff> Tariffs { get; set; } = new();

        public bool TryGetTariffByStopNumber(int stopNumber, out StopTariff stopTariff)
        {
            // SingleOrDefault throws InvalidOperationException when two entries share a stop
            // number, so stop numbers must be unique in Tariffs. When nothing matches, the method
            // returns false and the out value is null.
            stopTariff = Tariffs.SingleOrDefault(tariff => tariff.StopNumber == stopNumber);
            return stopTariff != null;
        }
    }

    public class StopTariff
    {
        public int StopNumber { get; set; }
        public List<ZoneRidePrice> RidePrices { get; set; } = new();
    }

    public record ZoneRidePrice(int StopNumber, int Price);

    public static class ZoneTariffsSerializer
    {
        /// <summary>
        /// Null properties are left out when writing and skipped when reading, so an unset
        /// SkipForward or SkipBackward flag never appears in the JSON.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new()
        {
            ContractResolver = new DefaultContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public static ZoneTariffs Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<ZoneTariffs>(json, Settings);
        }

        public static string Serialize(this ZoneTariffs o)
        {
            return JsonConvert.SerializeObject(o, Settings);
        }

    }
}
