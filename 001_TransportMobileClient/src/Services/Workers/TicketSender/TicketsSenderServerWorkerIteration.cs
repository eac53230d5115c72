/*
 * Sends locally stored tickets and passes to the server, and maps the requests and responses for
 * them. Each Execute reads all unsent tickets, handles them one by one, then waits two seconds, or
 * fifteen after an error. Cancelling ForceNext cuts that wait short, after which RecreateForceNext
 * replaces it. Direct-payment tickets go to the direct payment sender. Wallet tickets are paid or
 * bought when Unsent, or checked with the server when CancellationRequested, and each outcome is
 * saved, logged and published as a confirmed or cancelled event.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using Server.Client.Models.DirectPayment;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers.TicketSender
{
    class TicketsSenderServerWorkerIteration : ITicketsSenderServerWorkerIteration
    {
        private static readonly ILogger Log = Logs.Get<TicketsSenderServerWorkerIteration>();

        public static readonly TimeSpan IntervalBetweenIterations = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan IntervalBetweenIterationsIfError = TimeSpan.FromSeconds(15);

        private readonly IServerClient _server;
        private readonly SqliteRepository _rep;
        private readonly ITasking _tasking;
        private readonly IDirectPaymentSender _directPaymentSender;
        private readonly IEvents _events;

        /// <summary>
        /// Token source whose cancellation ends the current wait early. It is null until
        /// RecreateForceNext is first called, and WaitBetweenIterations reads its token, so that
        /// call must come before Execute.
        /// </summary>
        public CancellationTokenSource ForceNext { get; private set; }

        public TicketsSenderServerWorkerIteration(
            IEvents events,
            IServerClient server, SqliteRepository rep,
            ITasking tasking,
            IDirectPaymentSender directPaymentSender)
        {
            _events = events;
            _server = server;
            _rep = rep;
            _tasking = tasking;
            _directPaymentSender = directPaymentSender;
        }

        public void RecreateForceNext()
        {
            // The worker cancels ForceNext under the same lock, so it never meets a disposed source.
            lock (this)
            {
                // A cancelled source cannot be reset, so the previous one is disposed and a new
                // one takes its place.
                ForceNext?.Dispose();
                ForceNext = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Tickets are handled in order, and any exception not caught lower down aborts the rest of
        /// the pass. The remaining tickets are read again on the next pass.
        /// </summary>
        public async Task Execute(CancellationToken cancel)
        {
            try
            {
                var unsentTickets = await GetUnsentTickets(cancel);
                foreach (var ticket in unsentTickets)
                {
                    await ProcessUnsentTicket(ticket, cancel);
                }
                await WaitBetweenIterations(IntervalBetweenIterations);
            }
            catch (OperationCanceledException)
            {
                // Cancellation of the caller's token goes straight out to the caller, without a
                // wait. Any other cancellation, such as a timed-out request, counts as lost
                // connection.
                if (cancel.IsCancellationRequested)
                    throw;
                Log.Error("Ошибка отправки билетов/проездных: нет связи с сервером");
                await WaitBetweenIterations(IntervalBetweenIterationsIfError);
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка отправки билетов/проездных");
                await WaitBetweenIterations(IntervalBetweenIterationsIfError);
            }
        }

        private async Task<Ticket[]> GetUnsentTickets(CancellationToken cancel)
        {
            var tickets = await _rep.Tickets.GetUnsentTickets();
            if (tickets.Length > 0)
                Log.Debug($"Отправляем неотправленные билеты/проездные: count={tickets.Length}");
            // Checked after the read, so a stop requested during it is not followed by sending.
            cancel.ThrowIfCancellationRequested();
            return tickets;
        }

        private async Task ProcessUnsentTicket(Ticket ticket, CancellationToken cancel)
        {
            // Direct-payment tickets skip the state checks below; their handling, including
            // errors, is left to the direct payment sender.
            if (ticket.IsDirectPayment)
            {
                await ProcessUnsentDirectTicket(ticket, cancel);
                return;
            }

            await ProcessUnsentWalletTicket(ticket, cancel);
        }

        private async Task ProcessUnsentDirectTicket(Ticket ticket, CancellationToken cancel)
        {
            var tariffsFileVer = await _rep.KeyValues.GetTariffsVersion();
            await _directPaymentSender.Invoke(ticket, tariffsFileVer, cancel);
        }

        private async Task ProcessUnsentWalletTicket(Ticket ticket, CancellationToken cancel)
        {
            try
            {
                var tariffsFileVer = await _rep.KeyValues.GetTariffsVersion();

                // Tickets in any other state are left untouched.
                if (ticket.State == TicketState.Unsent)
                {
                    await PayTicket(ticket, tariffsFileVer, cancel);
                }
                else if (ticket.State == TicketState.CancellationRequested)
                {
                    await CancelOrConfirmTicket(ticket, tariffsFileVer, cancel);
                }
            }
            catch (ResponseErrorException e)
            {
                var ticketOrPass = ticket.IsShort ? "билета" : "проездного";

                Log.Error(e, $"Ошибка отправки {ticketOrPass} {ticket.ForLog()} на сервер");
                // The logout flag travels with the cancel event and is true only for error codes
                // 100 and 1000.
                var logout = e.ErrorCode is 100 or 1000;
                await CancelTicketLocally(ticket, e.ErrorDescription, logout);
            }
        }

        private async Task PayTicket(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            // Short tickets and passes for payment use the payment call, and passes for buying use
            // the purchase call. Any other kind throws InvalidOperationException, which bypasses
            // the ResponseErrorException handler and ends the pass through Execute's general
            // catch.
            if (ticket.IsShort || ticket.IsPassForPayment)
            {
                await PayTicketOnServer(ticket, tariffsFileVer, cancel);
            }
            else if (ticket.IsPassForBuying)
            {
                await BuyPassOnServer(ticket, tariffsFileVer, cancel);
            }
            else
            {
                throw new InvalidOperationException($"Неподдерживаемый вид билета: {ticket}");
            }

            // Saves the server fields and the Confirmed state that the mapper has just set on the
            // ticket.
            await _rep.Tickets.Update(ticket);
            Log.Debug($"{ticket.GetKind()} подтверждён: {ticket.ForLog()}");
            _events.Publish(new TicketConfirmedEvent(ticket.Id));
        }

        private async Task PayTicketOnServer(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            var request = TicketsSenderServerWorkerMapper.NewPaymentRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
            var response = await _server.Payment(request, cancel);
            TicketsSenderServerWorkerMapper.UpdateTicketFromResponse(ticket, response);
        }

        private async Task BuyPassOnServer(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            var request = TicketsSenderServerWorkerMapper.NewPurchaseLongTicketRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
            var response = await _server.PurchaseLongTicket(request, cancel);
            TicketsSenderServerWorkerMapper.UpdateTicketFromResponse(ticket, response);
        }

        private async Task CancelOrConfirmTicket(Ticket ticket, int tariffsFileVer, CancellationToken cancel)
        {
            var request = TicketsSenderServerWorkerMapper.NewCheckIfPaymentExistsRequest(ticket, tariffsFileVer, DateTimeOffset.Now);
            var response = await _server.CheckIfPaymentExists(request, cancel);
            // When the server has the payment, the ticket is confirmed with the server's data
            // despite the cancellation request. Otherwise it is cancelled with a user-cancel
            // reason.
            if (response.PaymentExists)
            {
                await ConfirmTicketLocally(ticket, response);
            }
            else
            {
                await CancelTicketLocally(ticket, $"{ticket.GetKind()} отменён пользователем.");
            }
        }

        private async Task ConfirmTicketLocally(Ticket ticket, CheckIfPaymentExistsResponse response)
        {
            TicketsSenderServerWorkerMapper.UpdateTicketFromResponse(ticket, response);

            await _rep.Tickets.Update(ticket);
            Log.Debug($"{ticket.GetKind()} подтверждён: {ticket.ForLog()}");
            _events.Publish(new TicketConfirmedEvent(ticket.Id));
        }

        /// <summary>
        /// Stores the cancellation first, then publishes the event with the reason and the logout
        /// flag, which defaults to false.
        /// </summary>
        private async Task CancelTicketLocally(Ticket ticket, string reason, bool logout = false)
        {
            await _rep.Tickets.Cancel(ticket);
            Log.Debug($"{ticket.GetKind()} отменён: {ticket.ForLog()} | {reason}");
            _events.Publish(new TicketCancelledEvent(ticket, reason, logout));
        }

        private async Task WaitBetweenIterations(TimeSpan delay)
        {
            try
            {
                // Waits on ForceNext's token, not on the caller's cancel, so only ForceNext cuts
                // the wait short.
                await _tasking.Delay(delay, ForceNext.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled source stays cancelled, so without a new one every later wait would
                // end at once.
                RecreateForceNext();
            }
        }
    }

    /// <summary>
    /// Builds server requests from Ticket fields and writes server responses back onto the Ticket.
    /// Prices pass through RubsToKopeks, and every request carries the device time and tariffs
    /// version given by the caller.
    /// </summary>
    static class TicketsSenderServerWorkerMapper
    {
        /// <summary>
        /// Amount and FullPrice both come from Price. OrderNumber is formatted with the invariant
        /// culture, so the number string does not depend on the device locale.
        /// </summary>
        public static PaymentRequest NewPaymentRequest(Ticket ticket, int tariffsFileVer, DateTimeOffset now)
        {
            return new PaymentRequest
            {
                ClientOperationId = ticket.TransactionId,
                Amount = ticket.Price.RubsToKopeks(),
                FullPrice = ticket.Price.RubsToKopeks(),
                ItineraryId = ticket.RouteId,
                ItineraryName = ticket.RouteName,
                ItineraryType = ticket.RouteType,
                PhoneNumber = ticket.PhoneNumber,
                OrganizationId = ticket.CarrierId,
                RegionCode = ticket.RegionId,
                EntranceStationName = ticket.StartBusStop,
                ExitStationName = ticket.EndBusStop,
                ZoneEntranceStationNumber = ticket.InStopNumber,
                ZoneExitStationNumber = ticket.OutStopNumber,
                ForwardDirection = ticket.IsForwardDirection,
                VehicleId = ticket.VehicleId,
                TicketSerial = ticket.SerialNumber,
                TicketNumber = ticket.OrderNumber.ToString(CultureInfo.InvariantCulture),
                LongTicketId = ticket.ActivePassId,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer
            };
        }

        /// <summary>
        /// A missing PassId throws while the request is built, before any server call is made.
        /// </summary>
        public static PurchaseLongTicketRequest NewPurchaseLongTicketRequest(Ticket ticket, int tariffsFileVer, DateTimeOffset now)
        {
            return new PurchaseLongTicketRequest
            {
                OperationId = ticket.TransactionId,
                LongTicketTypeId = ticket.PassId ?? throw new InvalidOperationException("Не удалось создать запрос покупки проездного: отсутствует PassId у билета"),
                Amount = ticket.Price.RubsToKopeks(),
                Series = ticket.SerialNumber,
                Number = ticket.OrderNumber,
                PhoneNumber = ticket.PhoneNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer,
                ClientStartOperationTime = ticket.ExpectedTicketStartDateTime,
            };
        }

        public static CheckIfPaymentExistsRequest NewCheckIfPaymentExistsRequest(
            Ticket ticket,
            int tariffsFileVer,
            DateTimeOffset now)
        {
            return new CheckIfPaymentExistsRequest
            {
                ClientOperationId = ticket.TransactionId,
                PhoneNumber = ticket.PhoneNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer
            };
        }

        /// <summary>
        /// Marks the ticket Confirmed along with the server id, picture fields, server time and
        /// check address; the CheckIfPaymentExists overload below does the same.
        /// </summary>
        public static void UpdateTicketFromResponse(Ticket ticket, PaymentResponse response)
        {
            ticket.ServerId = response.TicketId;
            ticket.PictureId = response.PictureId;
            ticket.PictureColorId = response.PictureColorId;
            ticket.ServerTime = response.ServerTicketTime;
            ticket.CheckUrl = response.CheckURL;
            ticket.State = TicketState.Confirmed;
        }

        public static void UpdateTicketFromResponse(Ticket ticket, CheckIfPaymentExistsResponse response)
        {
            ticket.ServerId = response.TicketId;
            ticket.PictureId = response.PictureId;
            ticket.PictureColorId = response.PictureColorId;
            ticket.ServerTime = response.ServerTicketTime;
            ticket.CheckUrl = response.CheckURL;
            ticket.State = TicketState.Confirmed;
        }

        /// <summary>
        /// Unlike the payment overloads, this sets no picture fields and takes ServerId from
        /// LongTicketId; it still marks the ticket Confirmed.
        /// </summary>
        public static void UpdateTicketFromResponse(Ticket ticket, PurchaseLongTicketResponse response)
        {
            ticket.ServerId = response.LongTicketId;
            ticket.ServerTime = response.ServerTicketTime;
            ticket.CheckUrl = response.CheckURL;
            ticket.State = TicketState.Confirmed;
        }

        public static DirectPaymentStartRequest NewDirectPaymentRequest(Ticket ticket, int tariffsFileVer, DateTimeOffset now)
        {
            return new DirectPaymentStartRequest
            {
                OperationId = ticket.TransactionId,
                Amount = ticket.Price.RubsToKopeks(),
                FullPrice = ticket.Price.RubsToKopeks(),
                ItineraryId = ticket.RouteId,
                ItineraryName = ticket.RouteName,
                ItineraryType = ticket.RouteType,
                PhoneNumber = ticket.PhoneNumber,
                OrganizationId = ticket.CarrierId,
                RegionCode = ticket.RegionId,
                EntranceStationName = ticket.StartBusStop,
                ExitStationName = ticket.EndBusStop,
                ZoneEntranceStationNumber = ticket.InStopNumber,
                ZoneExitStationNumber = ticket.OutStopNumber,
                ForwardDirection = ticket.IsForwardDirection,
                VehicleId = ticket.VehicleId,
                TicketSerial = ticket.SerialNumber,
                TicketNumber = ticket.OrderNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer,
                RedirectUrl = "https://tickets-app.example/app"
            };
        }

        /// <summary>
        /// Records the direct payment id and gate address without changing the ticket state.
        /// </summary>
        public static void UpdateTicketFromResponse(Ticket ticket, DirectPaymentStartResponse response)
        {
            ticket.DirectPaymentId = response.DirectPaymentId;
            ticket.GateUrl = response.GateUrl;
        }

        /// <summary>
        /// Unlike the wallet purchase request, this one also carries the region code. A missing
        /// PassId throws here too.
        /// </summary>
        public static DirectPaymentStartLongTicketRequest NewDirectPaymentLongTicketRequest(Ticket ticket, int tariffsFileVer, DateTimeOffset now)
        {
            return new DirectPaymentStartLongTicketRequest
            {
                OperationId = ticket.TransactionId,
                RegionCode = ticket.RegionId,
                LongTicketTypeId = ticket.PassId ?? throw new InvalidOperationException("Не удалось создать запрос покупки проездного: отсутствует PassId у билета"),
                Amount = ticket.Price.RubsToKopeks(),
                Series = ticket.SerialNumber,
                Number = ticket.OrderNumber,
                PhoneNumber = ticket.PhoneNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer,
                ClientStartOperationTime = ticket.ExpectedTicketStartDateTime,
                RedirectUrl = "https://tickets-app.example/app"
            };
        }

        public static void UpdateTicketFromResponse(Ticket ticket, DirectPaymentStartLongTicketResponse response)
        {
            ticket.DirectPaymentId = response.DirectPaymentId;
            ticket.GateUrl = response.GateUrl;
        }

        /// <summary>
        /// A ticket without DirectPaymentId sends 0 as the id, through GetValueOrDefault.
        /// </summary>
        public static DirectPaymentStatusRequest NewDirectPaymentStatusRequest(Ticket ticket, int tariffsFileVer, DateTimeOffset now)
        {
            return new DirectPaymentStatusRequest
            {
                DirectPaymentId = ticket.DirectPaymentId.GetValueOrDefault(),
                PhoneNumber = ticket.PhoneNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer
            };
        }

        /// <summary>
        /// Returns false and leaves the ticket unchanged when the status maps to -1. Otherwise it
        /// copies the server data, sets the mapped state and returns true.
        /// </summary>
        public static bool UpdateTicketFromResponse(Ticket ticket, DirectPaymentStatusResponse response)
        {
            var ticketState = ToTicketState(response.Status);
            // TicketState values are compared as integers here, so -1 acts as the no-change
            // marker.
            if (ticketState < 0)
                return false;

            // PaymentId takes precedence over LongTicketId. For example, PaymentId null and
            // LongTicketId 42 give ServerId "42", and both null give null.
            ticket.ServerId = (response.PaymentId ?? response.LongTicketId)?.ToString();
            ticket.ServerTime = response.TaskCreateTime;
            ticket.CheckUrl = response.CheckURL;
            ticket.PictureId = response.TicketInfo?.PictureId;
            ticket.PictureColorId = response.TicketInfo?.PictureColorId;
            ticket.State = ticketState;
            return true;

            // MoneyTransferSuccess, a null status and any unlisted status map to -1, so only the
            // completed, error and cancel statuses change the ticket.
            static int ToTicketState(DirectPaymentStatusEnum? status) => status switch
            {
                DirectPaymentStatusEnum.MoneyTransferSuccess => -1,
                DirectPaymentStatusEnum.ClientPaymentCompleted => TicketState.Confirmed,
                DirectPaymentStatusEnum.MoneyTransferError => TicketState.Cancelled,
                DirectPaymentStatusEnum.ClientCancelRequested => TicketState.Cancelled,
                DirectPaymentStatusEnum.OperationCancelled => TicketState.Cancelled,
                _ => -1
            };
        }

        /// <summary>
        /// Like the status request, this sends 0 as the id when DirectPaymentId is null.
        /// </summary>
        public static DirectPaymentCancelRequest NewDirectPaymentCancelRequest(Ticket ticket, int tariffsFileVer, DateTimeOffset now)
        {
            return new DirectPaymentCancelRequest
            {
                DirectPaymentId = ticket.DirectPaymentId.GetValueOrDefault(),
                PhoneNumber = ticket.PhoneNumber,
                DeviceTime = now,
                TariffsFileVersion = tariffsFileVer
            };
        }
    }
}
