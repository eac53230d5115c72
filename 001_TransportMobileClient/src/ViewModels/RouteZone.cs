/*
 * A priced trip segment between its boarding and exit stops, with direction.
 */
namespace TransportMobileClient.ViewModels;

public record RouteZone(RouteStop InStop, RouteStop OutStop, decimal Price, bool IsForwardDirection)
{
}
