/*
 * Buys a pass by adding a new ticket to a local database queue and then opening that ticket's
 * screen. Run returns at once while busy, shows a busy indicator and calls BuyImpl. BuyImpl reads
 * the verified phone number and the last stored ticket, refuses the purchase while that ticket is
 * still Unsent, builds the ticket, stores it, publishes TicketAddedEvent and navigates. The
 * ticket's fields come from the route state, user settings and the pass, with defaults for a
 * missing route. A PreconditionException shows its own message to the user. Any other failure is
 * logged and shown as a generic error.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Server.Client.Models;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
	/// <summary>
	/// Покупка проездного
	/// </summary>
	internal class MainBuyPassInteractor : InteractorBase, IMainBuyPassInteractor
	{
		private readonly IUserDataStorage _userData;
		private readonly SqliteRepository _rep;
		private readonly IAppDialogService _dialogs;
		private readonly Prism.Navigation.INavigationService _navigation;
		private readonly IEvents _events;


		public MainBuyPassInteractor(
			IUserDataStorage userData,
			SqliteRepository rep,
			IAppDialogService dialogs,
			Prism.Navigation.INavigationService navigation,
			IEvents events)
		{
			_userData = userData;
			_rep = rep;
			_dialogs = dialogs;
			_navigation = navigation;
			_events = events;
		}


		public async Task Run(
			RouteState routeState,
			Pass passForBuying,
			TicketVmActionOnConfirmation onConfirmationAction,
			DateTimeOffset? expectedTicketStartDateTime = null,
			Int32 customRegionId = 0)
		{
			if (IsBusy)
				return;

			try
			{
				// A null pass is thrown inside the try, so it is logged and reported with the
				// generic purchase error, not as a precondition message.
				if (passForBuying == null)
					throw new ArgumentNullException(nameof(passForBuying));

				await ShowBusy("Покупка проездного...");
				await BuyImpl(routeState, passForBuying, onConfirmationAction, expectedTicketStartDateTime, customRegionId);
				// HideBusy is called separately on the success path and in each catch block, so
				// the busy indicator is gone before any error dialog appears.
				await HideBusy();
			}
			catch (PreconditionException e)
			{
				await HideBusy();
				await _dialogs.ShowError(e.Message);
			}
			catch (Exception e)
			{
				await HideBusy();
				Log.Error(e, "Pass buying failed");
				await _dialogs.ShowError("Неожиданная ошибка покупки проездного");
			}
		}


		/// <summary>
		/// Купить проездной
		/// </summary>
		/// <param name="routeState">Состояние маршрута проезда</param>
		/// <param name="passForBuying">Проездной, который будет куплен</param>
		/// <param name="onConfirmationAction">Какое действие выполнить после оформления билета на посадочном терминале</param>
		/// <param name="expectedTicketStartDateTime">Ожидаемая дата и время начала действия билета</param>
		/// <param name="customRegionId">
		/// <para>Идентификатор региона проездного из купона скидки.</para>
		/// </param>
		private async Task BuyImpl(
			RouteState routeState,
			Pass passForBuying,
			TicketVmActionOnConfirmation onConfirmationAction,
			DateTimeOffset? expectedTicketStartDateTime,
			Int32 customRegionId)
		{
			String phoneNumber = await _userData.GetVerifiedPhoneNumber();
			Ticket lastTicket = await _rep.Tickets.GetLastTicket(phoneNumber);

			// A null state means there are no tickets yet. Only an Unsent last ticket blocks a
			// purchase.
			CheckPreconditions(lastTicket?.State);

			// The order number is the last ticket's Id plus one, not its OrderNumber. For example,
			// a last Id of 41 gives 42, and with no tickets the order number is 1.
			Ticket ticket = await NewTicket(
				routeState,
				passForBuying,
				phoneNumber,
				lastTicket != null ? lastTicket.Id + 1 : 1,
				expectedTicketStartDateTime,
				customRegionId);

			// The ticket is stored and announced before navigation, so the ticket screen opens for
			// a record that is already queued.
			await AddNewTicket(ticket);
			await ShowNewTicket(ticket, onConfirmationAction);
		}


		private static void CheckPreconditions(int? lastTicketState)
		{
			// Comparing a null state, meaning no tickets, to Unsent gives false, so a first
			// purchase passes.
			if (lastTicketState == TicketState.Unsent)
			{
				throw new PreconditionException("Нельзя купить проездной, пока оформляется старый билет/проездной");
			}
		}


		private async Task AddNewTicket(Ticket newTicket)
		{
			await _rep.Tickets.Add(newTicket);
			Log.Debug($"Проездной для оформления добавлен в БД-очередь: {newTicket.SerialNumber}.{newTicket.OrderNumber} {newTicket}");

			// Мы должны известить о новом билете, т.к. Tickets.Add не делает эту работу сам.
			_events.Publish(new TicketAddedEvent(newTicket.Id));
		}


		private Task ShowNewTicket(Ticket ticket, TicketVmActionOnConfirmation onConfirmationAction) =>
			_navigation.ShowTicket(ticket, onConfirmationAction);


		private async Task<Ticket> NewTicket(
			RouteState routeState,
			Pass passForBuying,
			String phoneNumber,
			Int32 orderNumber,
			DateTimeOffset? expectedTicketStartDateTime,
			Int32 customRegionId)
		{
			Int32 registrationNumber = await _userData.GetRegistrationNumber();
			String clientId = await _userData.GetClientId();
			// The carrier name comes from the selected route. With no route, or a null name, it is
			// looked up in the local passes table by pass id.
			String orgName = routeState?.Route?.CarrierName
				?? await _rep.Passes.GetOrgNameForBuyingPassWithoutSelectedRoute(passForBuying.Id);
			// Whether the pass is paid directly is decided from the pass and the current wallet
			// balance for this phone number.
			Boolean isDirectPayment = await IsDirectPayment(phoneNumber, passForBuying);
			
			return NewTicket(
				routeState,
				passForBuying,
				phoneNumber,
				registrationNumber,
				orderNumber,
				clientId,
				orgName,
				expectedTicketStartDateTime,
				isDirectPayment,
				customRegionId);
		}


		private async Task<Boolean> IsDirectPayment(String phoneNumber, Pass passForBuying)
		{
			Decimal balance = await _userData.GetWalletBalance(phoneNumber);
			return ViewModels.IsDirectPayment.ForPassBuying(passForBuying, balance);
		}

		
		/// <summary>
		/// Builds the ticket without any I/O. All values that need storage or settings are read
		/// beforehand by the async overload.
		/// </summary>
		private static Ticket NewTicket(RouteState s, Pass passForBuying,
			String phoneNumber, Int32 registrationNumber, Int32 orderNumber, String clientId, String orgName,
			DateTimeOffset? expectedTicketStartDateTime, Boolean isDirectPayment, Int32 customRegionId)
		{
			// SerialNumber is the phone number without "+7", a hyphen, then the registration
			// number padded to at least two digits, so 5 becomes "05" and 123 stays "123". A
			// customRegionId above zero overrides the route's region. Without a route, the region,
			// carrier, route id and type are 0 and the route name is empty. Without a QR, the
			// vehicle id is empty and the transport type is null. DateStart is the purchase time,
			// separate from the expected start.
			return new Ticket
			{
				TransactionId = Guid.NewGuid(),
				PassId = passForBuying.Id,
				Price = passForBuying.Price,
				SerialNumber = phoneNumber.Replace("+7", "") + "-" + registrationNumber.ToString("D2"),
				OrderNumber = orderNumber,
				PhoneNumber = phoneNumber,
				DateStart = DateTimeOffset.Now,
				ExpectedTicketStartDateTime = expectedTicketStartDateTime,
				RouteName = s?.Route?.Name ?? "",
				OrganizationName = orgName,
				IsDirectPayment = isDirectPayment,
				WalletNumber = clientId,
				RegionId = customRegionId > 0
					? customRegionId
					: s?.Route?.RegionId ?? 0,
				CarrierId = s?.Route?.CarrierId ?? 0,
				RouteId = s?.Route?.RouteId ?? 0,
				RouteType = s?.Route?.Type ?? 0,
				TransportType = s?.RouteQr?.VehicleType,
				VehicleId = s?.RouteQr?.VehicleId ?? ""
			};
		}


		/// <summary>
		/// A purchase refusal whose message is meant for the user and is shown without being
		/// logged.
		/// </summary>
		private class PreconditionException : Exception
		{
			public PreconditionException(String message) : base(message)
			{
			}
		}


		private static readonly ILogger Log = Logs.Get<MainBuyPassInteractor>();
	}
}
