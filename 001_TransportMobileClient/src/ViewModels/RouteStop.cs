/*
 * Positional record that pairs a stop's number with its name, compared by value.
 */
namespace TransportMobileClient.ViewModels;

public record RouteStop(int Number, string Name);
