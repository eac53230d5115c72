/*
 * One tariff set that SqliteRepository.UpdateTariffs writes in place of the stored routes, passes
 * and their links.
 */
using System;
using System.Collections.Generic;

namespace TransportMobileClient.Storage
{
    public record Tariffs
    (
        int Version,
        IEnumerable<Route> Routes,
        IEnumerable<Pass> Passes,
        IEnumerable<PassRouteLink> PassRouteLinks
    );
}
