/*
 * Holds zone tariff data: the zone's stops plus separate forward and backward direction tariffs,
 * each starting as an empty instance.
 */
using System.Collections.Generic;

namespace TransportMobileClient.Storage.Zones
{
    public record ZoneOutStop(ZoneStop Info, decimal Price, bool IsForwardDirection);
    public class ZoneTariffs
    {
        public List<ZoneStop> Stops { get; set; } = new();

        public ZoneDirectionTariff Forward { get; set; } = new();

        public ZoneDirectionTariff Backward { get; set; } = new();
    }
}
