/*
 * Adds two Ticket helpers: a short identity string for log lines, and a kind label.
 */
using Server.Client;
using Server.Client.Models.DirectPayment;
using TransportMobileClient.Events;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.TicketSender
{
    internal static class TicketSenderExtensions
    {
        public static string ForLog(this Ticket t) => $"{t.Id} {t.SerialNumber}.{t.OrderNumber}";
        /// <summary>
        /// Anything that is not a pass to buy, including short tickets, is labelled "Билет".
        /// </summary>
        public static string GetKind(this Ticket t) => t.IsPassForBuying ? "Проездной" : "Билет";
    }
}
