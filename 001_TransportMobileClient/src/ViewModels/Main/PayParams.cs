/*
 * Immutable record pairing a route state with an active pass. Records compare by value.
 */
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels.Main
{
    public record PayParams(
        RouteState State, 
        ActivePass Pass);
}
