namespace TransportMobileClient.Events;

/// <summary>
///   Marks a type as an application event that IEvents publishes and delivers to subscribers
/// </summary>
public interface IEvent
{
}
