namespace TransportMobileClient.Events;

/// <summary>
///   Published by UserDataStorage.SaveRegionId once the new region id is saved; the main page then reloads what it shows
/// </summary>
public record SavedRegionIdUpdated : IEvent;
