/*
 * Moves one ticket through the server's direct-payment flow according to its stored state. An
 * Unsent ticket without a DirectPaymentId starts a payment, as a short ticket or as a pass to buy.
 * An Unsent ticket that has an id gets its payment status polled instead. A CancellationRequested
 * ticket asks the server to cancel the payment. Each outcome is written to the repository and
 * announced through events: payment started, ticket confirmed or ticket cancelled. Cancellations
 * and errors other than ResponseErrorException are not caught here and reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models.DirectPayment;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.TicketSender
{
    public class DirectPaymentTicketSender : IDirectPaymentSender
    {
        private static readonly ILogger Log = Logs.Get<DirectPaymentTicketSender>();

        private readonly SqliteRepository _rep;
        private readonly IEvents _events;
        private readonly IServerClient _server;

        public DirectPaymentTicketSender(SqliteRepository rep, IEvents events, IServerClient server)
        {
            _rep = rep;
            _events = events;
            _server = server;
        }

        /// <summary>
        /// Only Unsent and CancellationRequested tickets are handled; tickets in any other state are left
        /// untouched.
        /// </summary>
        public async Task Invoke(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            if (ticket.State == TicketState.Unsent)
                await PayTicket(ticket, tariffsFileVer, cancel);
            else if (ticket.State == TicketState.CancellationRequested)
                await TryCancelTicket(ticket, tariffsFileVer, cancel);
        }

        /// <summary>
        /// The presence of DirectPaymentId chooses between starting a new payment and checking an
        /// existing one.
        /// </summary>
        private async Task PayTicket(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            if (!ticket.DirectPaymentId.HasValue)
                await StartDirectPay(ticket, tariffsFileVer, cancel);
            else await UpdateDirectPayStatus(ticket, tariffsFileVer, cancel);
        }

        private async Task StartDirectPay(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            try
            {
                if (ticket.IsShort)
                    await StartDirectPayTicketOnServer(ticket, tariffsFileVer, cancel);
                else if (ticket.IsPassForBuying)
                    await StartDirectBuyPassOnServer(ticket, tariffsFileVer, cancel);
                else
                    throw new InvalidOperationException($"Неподдерживаемый вид билета: {ticket}");

                Log.Debug($"{ticket.GetKind()} отправлен на прямую оплату: {ticket.ForLog()}");
                _events.Publish(new TicketDirectPaymentStarted(ticket.Id));
            }
            catch (ResponseErrorException e)
            {
                var ticketDescription = ticket.IsShort ? "билета" : "проездного";
                Log.Error(e, $"Ошибка отправки на прямую оплату {ticketDescription} {ticket.ForLog()}");

                // Codes 100 and 1000 also mark the cancellation as requiring a logout; any other
                // code only cancels the ticket with the server's error description.
                var logout = e.ErrorCode == 100 || e.ErrorCode == 1000;
                await CancelTicketLocally(ticket, e.ErrorDescription, logout);
            }
        }

        private async Task StartDirectPayTicketOnServer(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            var request = TicketsSenderServerWorkerMapper.NewDirectPaymentRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
            var response = await _server.StartDirectPayment(request, cancel);
            // The mapper's fields are copied into the ticket, and the ticket is then saved before
            // Invoke reports the payment as started.
            TicketsSenderServerWorkerMapper.UpdateTicketFromResponse(ticket, response);
            await _rep.Tickets.Update(ticket);
        }

        private async Task StartDirectBuyPassOnServer(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            var request = TicketsSenderServerWorkerMapper.NewDirectPaymentLongTicketRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
            var response = await _server.StartDirectPaymentLongTicket(request, cancel);
            TicketsSenderServerWorkerMapper.UpdateTicketFromResponse(ticket, response);
            await _rep.Tickets.Update(ticket);
        }

        private async Task UpdateDirectPayStatus(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            var request = TicketsSenderServerWorkerMapper.NewDirectPaymentStatusRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
            var response = await _server.GetDirectPaymentStatus(request, cancel);

            // Only a status change reported by the mapper is acted on; otherwise the ticket is not
            // saved, and it will be polled again on a later call.
            if (TicketsSenderServerWorkerMapper.UpdateTicketFromResponse(ticket, response))
            {
                if (ticket.State == TicketState.Confirmed)
                {
                    await _rep.Tickets.Update(ticket);
                    Log.Debug($"{ticket.GetKind()} подтверждён: {ticket.ForLog()}");
                    _events.Publish(new TicketConfirmedEvent(ticket.Id));
                }
                else
                {
                    // Every changed status other than Confirmed cancels the ticket; only
                    // MoneyTransferError is given a distinct reason.
                    var reason = response.Status == DirectPaymentStatusEnum.MoneyTransferError ? ": ошибка на этапе снятия средств со счета клиента" : " пользователем";
                    await CancelTicketLocally(ticket, $"{ticket.GetKind()} отменён{reason}.", false);
                }
            }
        }

        private async Task TryCancelTicket(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            try
            {
                var request = TicketsSenderServerWorkerMapper.NewDirectPaymentCancelRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
                // The ticket is cancelled locally only after the server accepts the cancel
                // request.
                await _server.CancelDirectPayment(request, cancel);
                await CancelTicketLocally(ticket, $"{ticket.GetKind()} отменён пользователем.", false);
            }
            catch (ResponseErrorException e)
            {
                var ticketDescription = ticket.IsShort ? "билета" : "проездного";
                Log.Error(e, $"Ошибка отмены {ticketDescription} на сервере: статус измененён на Unsent | {ticket.ForLog()}");

                // Moving the ticket back to Unsent makes the next Invoke pay it again, or poll its
                // status if it already has a payment id.
                ticket.State = TicketState.Unsent;
                await _rep.Tickets.Update(ticket);
            }
        }

        private async Task CancelTicketLocally(Ticket ticket, string reason, bool logout)
        {
            // The event is published only after the repository call completes.
            await _rep.Tickets.Cancel(ticket);
            Log.Debug($"{ticket.GetKind()} отменён локально: {ticket.ForLog()} | {reason}");
            _events.Publish(new TicketCancelledEvent(ticket, reason, logout));
        }
    }
}
