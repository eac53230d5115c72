/*
 * Declares an event record with no members, so its type alone carries the signal.
 */
namespace TransportMobileClient.Events;

public record ForceActivePassesUpdate : IEvent;
