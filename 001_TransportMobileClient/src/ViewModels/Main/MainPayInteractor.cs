/*
 * Creates a ride ticket. Run shows a busy screen; PayImpl reads the verified phone number and the
 * last stored ticket, and refuses to go on while that ticket is still Unsent. It then builds a new
 * ticket from PayParams and user data, saves it, publishes TicketAddedEvent and opens the ticket
 * page. After navigation it raises ResetRouteAndUpdateRequested. A precondition failure is shown
 * with its own message; any other exception is logged and replaced by a general payment error.
 */
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    public class MainPayInteractor : InteractorBase
    {
        /// <summary>
        /// A subscriber must be attached before Run is called, because ShowNewTicket invokes this
        /// event with no null check.
        /// </summary>
        public event Func<Task> ResetRouteAndUpdateRequested;

        #region Initialization

        private static readonly NLog.ILogger Log = Logs.Get<MainPayInteractor>();

        private readonly IUserDataStorage _userData;
        private readonly SqliteRepository _rep;
        private readonly IAppDialogService _dialogs;
        private readonly INavigationService _navigation;
        private readonly IEvents _events;

        public MainPayInteractor(IUserDataStorage userData, SqliteRepository rep, IAppDialogService dialogs,
            INavigationService navigation, IEvents events)
        {
            _userData = userData;
            _rep = rep;
            _dialogs = dialogs;
            _navigation = navigation;
            _events = events;
        }

        #endregion

        public async Task Run(PayParams ps)
        {
            // Returns at once while an earlier Run is still busy, so a second tap during payment
            // does not create a second ticket.
            if (IsBusy)
                return;

            try
            {
                await ShowBusy("Оплата проезда...");

                await PayImpl(ps);

                await HideBusy();

            }
            catch (PreconditionException e)
            {
                // Every path hides the busy screen before any dialog appears.
                await HideBusy();
                await _dialogs.ShowError(e.Message);
            }
            catch (Exception e)
            {
                await HideBusy();
                Log.Error(e, "Ticket payment failed");
                await _dialogs.ShowError("Неожиданная ошибка оплаты проезда");
            }
        }

        private async Task PayImpl(PayParams ps)
        {
            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            var lastTicket = await _rep.Tickets.GetLastTicket(phoneNumber);
            // With no earlier ticket the state is null, which passes the check.
            CheckPreconditions(lastTicket?.State);

            // The order number is the last ticket's Id plus one, or 1 when there is none. For
            // example, a last Id of 41 gives 42, and a null lastTicket makes the sum null so the 1
            // is used.
            var newTicket = await NewTicket(ps, phoneNumber, lastTicket?.Id + 1 ?? 1);
            await AddNewTicket(newTicket);
            await ShowNewTicket(newTicket);
        }

        private static void CheckPreconditions(int? lastTicketState)
        {
            if (lastTicketState == TicketState.Unsent)
                throw new PreconditionException("Нельзя оплатить новый билет, пока оформляется старый");
        }

        private async Task AddNewTicket(Ticket newTicket)
        {
            await _rep.Tickets.AddNew(newTicket);

            Log.Debug($"Билет для оформления добавлен в БД-очередь: " +
                      $"{newTicket.SerialNumber}.{newTicket.OrderNumber} {newTicket}");

            // Published only after the insert completes, so listeners get the id of a ticket that
            // is already stored.
            _events.Publish(new TicketAddedEvent(newTicket.Id));
        }

        private async Task ShowNewTicket(Ticket ticket)
        {
            await _navigation.ShowTicket(ticket, TicketVmActionOnConfirmation.None);
            await ResetRouteAndUpdateRequested();
         }

        private async Task<Ticket> NewTicket(PayParams ps, string phoneNumber, int orderNumber)
        {
            var registrationNumber = await _userData.GetRegistrationNumber();
            var clientId = await _userData.GetClientId();
            var walletBalance = await _userData.GetWalletBalance(phoneNumber);
            // The direct-payment flag depends on the route, the zone, whether no pass was chosen,
            // and the wallet balance.
            var isDirectPayment = IsDirectPayment.ForRoutePayment(
                ps.State.Route, ps.State.Zone, ps.Pass == null, walletBalance);

            return NewTicket(ps, phoneNumber, orderNumber, registrationNumber, clientId, isDirectPayment);
        }

        private static Ticket NewTicket(PayParams ps, string phoneNumber, int orderNumber,
            int registrationNumber, string clientId, bool isDirectPayment)
        {
            // SerialNumber is the phone with "+7" removed, a hyphen, then the registration number
            // padded to two digits; "+79001234567" with 5 gives "9001234567-05". Price is the zone
            // price when a zone is set, else the route price. Without a zone the stop fields and
            // direction stay null.
            return new Ticket
            {
                OrderNumber = orderNumber,
                SerialNumber = $"{phoneNumber.Replace("+7", "")}-{registrationNumber:D2}",
                DateStart = DateTimeOffset.Now,
                Price = ps.State.Zone?.Price ?? ps.State.Route.Price,
                RouteName = ps.State.Route.Name,
                OrganizationName = ps.State.Route.CarrierName,
                TransactionId = Guid.NewGuid(),
                WalletNumber = clientId,
                RegionId = ps.State.Route.RegionId,
                CarrierId = ps.State.Route.CarrierId,
                RouteId = ps.State.Route.RouteId,
                PhoneNumber = phoneNumber,
                RouteType = ps.State.Route.Type,
                TransportType = ps.State.RouteQr.VehicleType,
                VehicleId = ps.State.RouteQr.VehicleId,
                PassId = ps.Pass?.LongTicketTypeId,
                ActivePassId = ps.Pass?.Id,
                IsDirectPayment = isDirectPayment,
                StartBusStop = ps.State.Zone?.InStop?.Name,
                EndBusStop = ps.State.Zone?.OutStop?.Name,
                InStopNumber = ps.State.Zone?.InStop?.Number,
                OutStopNumber = ps.State.Zone?.OutStop?.Number,
                IsForwardDirection = ps.State.Zone?.IsForwardDirection,
            };
        }

        /// <summary>
        /// Private, so it is thrown only by CheckPreconditions. Run shows its message to the user
        /// directly instead of the general error.
        /// </summary>
        private class PreconditionException : Exception
        {
            public PreconditionException(string message) : base(message)
            {
            }
        }
    }
}
