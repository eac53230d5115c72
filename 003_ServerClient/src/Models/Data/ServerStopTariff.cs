/*
 * JSON-mapped shapes for zone tariffs. A stop has a number and a name, and a direction's tariff
 * lists per-stop entries. Each entry holds prices keyed by stop number, using the short JSON keys
 * sn, snm, prices and pr.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Server.Client.Models.Data;
public record ServerZoneStop([JsonProperty("sn")] int Number, [JsonProperty("snm")] string Name) {
    public int Number { get; init; } = Number;

    public string Name { get; init; } = Name;

    /// <summary>
    /// Both skip flags are nullable, so a stop can leave either direction's flag unset.
    /// </summary>
    public bool? SkipForward { get; set; }

    public bool? SkipBackWard { get; set; }
}
public class ServerZoneDirectionTariff
{
    public List<ServerStopTariff> Tariffs { get; set; } = new();
}

public class ServerStopTariff
{
    [JsonProperty("sn")]
    public int StopNumber { get; set; }

    [JsonProperty("prices")]
    public List<ServerZoneRidePrice> RidePrices { get; set; } = new();
}

/// <summary>
/// This sn value sits inside a list that already belongs to a ServerStopTariff with its own sn, so
/// each price pairs two stop numbers.
/// </summary>
public record ServerZoneRidePrice([JsonProperty("sn")] int StopNumber, [JsonProperty("pr")] int Price) {
    public int StopNumber { get; init; } = StopNumber;

    public int Price { get; init; } = Price;
}
