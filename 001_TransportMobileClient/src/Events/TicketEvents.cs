using TransportMobileClient.Storage;

namespace TransportMobileClient.Events
{
    /// <summary>
    /// Билет добавлен в очередь на оформление
    /// </summary>
    public record TicketAddedEvent(int TicketId) : IEvent;

    /// <summary>
    /// Сервер подтвердил билет
    /// </summary>
    public record TicketConfirmedEvent(int TicketId) : IEvent;

    /// <summary>
    /// Билет отменен; ShouldLogout - сервер требует выхода из учетной записи
    /// </summary>
    public record TicketCancelledEvent(Ticket Ticket, string Reason, bool ShouldLogout) : IEvent
    {
        public int TicketId => Ticket.Id;
    }

    /// <summary>
    /// По билету начата прямая (СБП) оплата
    /// </summary>
    public record TicketDirectPaymentStarted(int TicketId) : IEvent;

    /// <summary>
    /// Получено СМС
    /// </summary>
    public record SmsReceivedEvent(string Body, string OriginatingAddress, string ServiceCenterAddress) : IEvent;
}
