namespace TransportMobileClient.Events
{
    /// <summary>
    /// Обновление информации о действующих абонементах
    /// </summary>
    public record ActivePassesUpdated : IEvent;

    /// <summary>
    /// Обновление информации об SBP-подписках
    /// </summary>
    public record ActiveSbpSubscriptionsUpdated : IEvent;

    /// <summary>
    /// Детальный баланс карты обновлен
    /// </summary>
    public record BalanceUpdatedEvent(decimal Value, decimal IncrementSum, bool IsAutoreplanishment, bool IsAutoreplanishmentEnabled, bool IsInitialBalanceUpdate) : IEvent;

    /// <summary>
    /// Has no payload; publishing it only signals that the balance should be refreshed.
    /// </summary>
    public record BalanceUpdateRequired : IEvent;

    /// <summary>
    /// Флаг состояния автопополнения загружен с сервера и сохранен локально для синхронизации интерфейса
    /// </summary>
    public record AutoReplenishmentFlagFromServerSaved : IEvent;

    /// <summary>
    /// New tariffs (routes and passes) are stored; what the main page shows from them is refreshed
    /// </summary>
    public record TariffsUpdated : IEvent;
}
