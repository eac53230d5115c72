namespace TransportMobileClient.Events;

/// <summary>
///   When allocated, leads to automatic logout and navigation away from the current page
/// </summary>
public record LogoutMandatedByServerEvent(string Reason) : IEvent;
