/*
 * Groups a zone stop list with separate forward and backward tariff tables, all starting as empty
 * objects rather than null.
 */
using System.Collections.Generic;

namespace Server.Client.Models.Data;

public class ServerZoneTariffs
{
    public List<ServerZoneStop> Stops { get; set; } = new();

    public ServerZoneDirectionTariff TariffForward { get; set; } = new();

    public ServerZoneDirectionTariff TariffBackWard { get; set; } = new();
}
