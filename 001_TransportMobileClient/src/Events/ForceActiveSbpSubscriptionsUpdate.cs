namespace TransportMobileClient.Events;

/// <summary>
///   When received, the displayed list of SBP subscriptions needs to be refreshed
/// </summary>
public record ForceActiveSbpSubscriptionsUpdate : IEvent;
