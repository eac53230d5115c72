/*
 * Groups a route, its QR data and its zone, each of which may be null.
 */
namespace TransportMobileClient.ViewModels;

public record RouteState(
	Storage.Route? Route,
	Services.QRCode.RouteQr? RouteQr,
	RouteZone? Zone);
