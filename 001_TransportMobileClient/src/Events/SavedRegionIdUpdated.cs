namespace TransportMobileClient.Events;

/// <summary>
///   Dispatched when the SDK returns with an updated region code, which means we need to update the selected regionid in user settings DB and prefs, and refresh the UI
/// </summary>
public record SavedRegionIdUpdated : IEvent;
