// Stand-in for the ticketing server: the tariffs data it serves, read from tariffs.json beside it.
using Server.Client.Models;
using Server.Client.Models.Data;
using Server.Client.Utils;

namespace TransitServer;

public class CarrierData
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Inn { get; set; }
    public List<VehicleData> Vehicles { get; set; } = new();
}

public class AutoReplenishmentData
{
    public int Below { get; set; }
    public int Amount { get; set; }
}

public class VehicleData
{
    public string Number { get; set; }
    public int RouteId { get; set; }
    public int? SubRouteId { get; set; }
    public string SbpLink { get; set; }
}

/// <summary>
/// The data file: regions, carriers with their vehicles, the routes and passes of the tariffs file, and the
/// ticket symbols and colours the server hands out day by day.
/// </summary>
public class TransitData
{
    public int Version { get; set; }
    public RegionDTO[] Regions { get; set; } = Array.Empty<RegionDTO>();
    public List<CarrierData> Carriers { get; set; } = new();
    public Trip[] Trips { get; set; } = Array.Empty<Trip>();
    public LongTicketType[] LongTicketTypes { get; set; } = Array.Empty<LongTicketType>();
    public LongTicketTypeToRouteBinding[] LongTicketBindings { get; set; } = Array.Empty<LongTicketTypeToRouteBinding>();
    public AutoReplenishmentData AutoReplenishment { get; set; } = new();
    public string[] TicketSymbols { get; set; } = Array.Empty<string>();
    public string[] TicketColors { get; set; } = Array.Empty<string>();

    public static string DefaultPath => Path.Combine(AppContext.BaseDirectory, "tariffs.json");

    public static TransitData Load(string path)
    {
        var data = File.ReadAllText(path).JsonDeserialize<TransitData>();
        foreach (var trip in data.Trips)
            trip.CarrierName ??= data.Carriers.FirstOrDefault(x => x.Id == trip.CarrierId)?.Name;
        return data;
    }

    /// <summary>The tariffs file as GetFiles sends it: a TransportData JSON.</summary>
    public string TariffsFile() => new TransportData
    {
        Trips = Trips,
        LongTicketTypes = LongTicketTypes,
        LongTicketBindings = LongTicketBindings
    }.JsonSerialize();

    /// <summary>A route or sub-route of the carrier, with the route it belongs to.</summary>
    public (Trip Trip, SubTrip SubTrip)? FindRoute(int carrierId, int routeId)
    {
        foreach (var trip in Trips.Where(x => x.CarrierId == carrierId))
        {
            if (trip.Id == routeId)
                return (trip, null);
            var subTrip = trip.SubTrips?.FirstOrDefault(x => x.Id == routeId);
            if (subTrip != null)
                return (trip, subTrip);
        }
        return null;
    }

    /// <summary>
    /// The price in kopeks of a ride on the route, or between two stops of a zone route; null when the
    /// route has no fixed price.
    /// </summary>
    public static int? RidePrice(Trip trip, SubTrip subTrip, int? inStop, int? outStop, bool? forward)
    {
        if (trip.Type != RouteTypes.Zone)
            return subTrip?.Price ?? trip.Price;
        var zones = subTrip?.Zones ?? trip.Zones;
        var direction = forward ?? true ? zones?.TariffForward : zones?.TariffBackWard;
        var price = direction?.Tariffs.FirstOrDefault(x => x.StopNumber == inStop)?.RidePrices
            .FirstOrDefault(x => x.StopNumber == outStop);
        return price?.Price ?? throw new ApiError(ErrorCodes.WrongPrice, "Нет тарифа между выбранными остановками");
    }

    public bool PassValidOnRoute(int passTypeId, Trip trip) =>
        LongTicketBindings.Any(x => x.LongTicketTypeId == passTypeId && x.RouteFileId == trip.Id);

    public (CarrierData Carrier, VehicleData Vehicle)? FindVehicle(Func<VehicleData, bool> match)
    {
        foreach (var carrier in Carriers)
        {
            var vehicle = carrier.Vehicles.FirstOrDefault(match);
            if (vehicle != null)
                return (carrier, vehicle);
        }
        return null;
    }

    /// <summary>The symbol and colour of today's tickets, so a controller can tell a fresh ticket.</summary>
    public (string Symbol, string Color) SymbolOfDay(DateTimeOffset time) =>
        (TicketSymbols[time.DayOfYear % TicketSymbols.Length], TicketColors[time.DayOfYear % TicketColors.Length]);
}
