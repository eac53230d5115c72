/*
 * Pairs a carrier id with a route id, the key used to look up one route.
 */
namespace TransportMobileClient.Storage
{
    public record RouteIdentity(int CarrierId, int RouteId);
}
