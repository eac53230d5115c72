/*
 * Holds the page names and parameter keys shared between the code that navigates and the pages it
 * opens, and wraps Prism's dialog and navigation services in extension methods. Each navigation
 * method builds a path from those names, either relative to the current page or absolute through
 * NavigationRoot or MainRoot. It attaches parameters under the matching keys, awaits NavigateAsync
 * and passes the result to CheckResult, which turns a failed navigation into a thrown exception.
 * Many methods read one shared static device object and turn animation off on iOS. ShowQrScanning
 * also waits for a value that the opened page hands back.
 */
using Server.Client.Models;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using System.Threading.Tasks;
using Prism.Navigation;
using System.Collections.Generic;
using Prism.Services;
using System;

namespace TransportMobileClient.ViewModels
{
	/// <summary>
	/// Page names must match the names the pages are registered under for Prism navigation.
	/// Parameter keys are read back by the receiving page, so changing a key on one side only
	/// leaves that page without its value.
	/// </summary>
	internal static class NavigationKnown
	{
		public const string DepositPage = "DepositPage";

		public const string RouteManualSelection = "RouteManualSelectionPage";
		public static class RouteManualSelectionPageParams
		{
			public const string Route = "Route";
		}

		public const string ErrorPage = "ErrorPage";

		public static class ErrorPageParams
		{
			public const string ErrorText = "ErrorText";
		}

		public const string LicenseAgreement = "LicensePage";

		public const string MainPage = "MainPage";

		public static class MainPageParams
		{
			public const string ShowChooseRegion = "ShowChooseRegion";
		}

		public const string MainMasterDetailPage = "MainMasterDetailPage";

		public const string NavigationPage = "AppNavigationPage";

		/// <summary>
		/// A leading slash makes Prism treat the path as absolute and reset the stack:
		/// NavigationRoot("X") gives "/AppNavigationPage/X".
		/// </summary>
		public static string NavigationRoot(string relativePagePath)
		{
			return $"/{NavigationPage}/{relativePagePath}";
		}

		/// <summary>
		/// MainRoot("MainPage") yields "/MainMasterDetailPage/AppNavigationPage/MainPage", which
		/// rebuilds the stack with the master-detail page at its root.
		/// </summary>
		public static string MainRoot(string relativePagePath)
		{
			return $"/{MainMasterDetailPage}/{NavigationPage}/{relativePagePath}";
		}

		public const string PhoneVerificationPage = "PhoneVerificationPage";

		public static class PhoneVerificationPageParams
		{
			public const string PhoneNumber = "PhoneNumber";
			public const string IsLicenseRead = "IsLicenseRead";
		}

		public const string TelegramPhoneVerificationPage = "TelegramPhoneVerificationPage";

		public const string TicketListPage = "TicketListPage";
		public static class TicketListPageParams
		{
			public const string Phone = "Phone";
		}

		public const string ActivePassListPage = "ActivePassListPage";

		public const string ActivePassSelectionPage = "ActivePassSelectionPage";
		
		public static class ActivePassSelectionPageParams
		{
			public const string SelectedActivePass = "SelectedActivePass";
		}

		public const string PayTypeSelectionPage = "PayTypeSelectionPage";

        public static class PayTypeSelectionPageParams
        {
			public const string CanBuyTicket = "CanBuyTicket";
			/// <summary>
			/// Its value differs from ActivePassSelectionPageParams.SelectedActivePass, so the two
			/// entries use different keys even though the member names match.
			/// </summary>
			public const string SelectedActivePass = "PayTypeSelectionPageParams.SelectedActivePass";
        }

		public const string SubRouteManualSelectionPage = "SubRouteManualSelectionPage";

		public static class SubRouteManualSelectionPageParams
		{
			public const string SelectionType = "SelectionType";
			public const string SelectedPass = "SelectedPass";
			public const string SelectedSubRoute = "SelectedSubRoute";
		}

		public const string PaymentGatewayPage = "PaymentGatewayPage";
		public static class PaymentGatewayPageParams
		{
			public const string Url = "Url";
		}

		public const string PassesForBuyingPage = "PassesForBuyingPage";

		public const string ReplenishmentListPage = "ReplenishmentListPage";

		public const string SupportPage = "SupportPage";

		public const string AccountClosingPage = "AccountClosingPage";

		public const string AboutProblemPage = "AboutProblemPage";

		public const string TicketPage = "TicketPage";

		public static class TicketPageParams
		{
			public const string Data = "Data";
		}

		public const string TicketQrCodePage = "TicketQrCodePage";

		public static class TicketQrCodePageParams
		{
			public const string Ticket = "Ticket";
		}

		public const string CheckPage = "CheckPage";

		public static class CheckPageParams
		{
			public const string Url = "Url";
		}

		public const string TicketSymbolDemoPage = "TicketSymbolDemoPage";

		public const string VehicleManualSelectionPage = "VehicleManualSelectionPage";

		/// <summary>
		/// ShowMainWithSelectedRoute uses RouteState as the key that carries the chosen route state
		/// to the main page.
		/// </summary>
		public static class VehicleNumberSelectionPageParams
		{
			public const string RouteState = "RouteState";
		}

		public const string SettingsPage = "SettingsPage";

		public const string QrCodeScanningPage = "QrCodeScanningPage";

		public static class QrCodeScanningPageParams
		{
			/// <summary>
			/// AwaitedQrCode carries the TaskCompletionSource created in ShowQrScanning; Params
			/// carries the scanner settings.
			/// </summary>
			public const string Params = "Params";
			public const string AwaitedQrCode = "AwaitedQrCode";
		}

		public const string InStopSelectionPage = "InStopSelectionPage";

		public static class InStopSelectionPageParams
		{
			public const string InStopSelectionCanceled = "InStopSelectionCanceled";
		}

		public const string OutStopSelectionPage = "OutStopSelectionPage";

		public static class OutStopSelectionPageParams
		{
			public const string InStop = "InStop";
			public const string Result = "OutStopSelectionPageParams.Result";
		}
	}

	internal static class NavigationExtensions
	{
		/// <summary>
		/// Static and shared by every method here. SetDeviceForTests replaces it for all later
		/// calls, and each call reads the field anew, so the swap takes effect at once.
		/// </summary>
		private static IDevice _device = new MyDevice();
		public static void SetDeviceForTests(IDevice device)
		{
			_device = device;
		}
	
		/// <summary>
		/// Gives true when the accept button is pressed and false for the other button, as
		/// DisplayAlertAsync does for accept and cancel.
		/// </summary>
		public static Task<bool> ShowYesNo(this IPageDialogService dlg, string message)
		{
			return dlg.DisplayAlertAsync("Подтверждение", message, "Да", "Нет");
		}

		/// <summary>
		/// Unlike a bare GoBackAsync, a failed back navigation surfaces here as an exception.
		/// </summary>
		public static async Task GoBackAndThrowOnError(this INavigationService nav)
		{
			var result = await nav.GoBackAsync();
			CheckResult(result);
        }

		public static async Task ShowRouteManualSelection(this INavigationService nav)
		{
			var result = await nav.NavigateAsync(NavigationKnown.RouteManualSelection);
			CheckResult(result);
		}

		public static async Task ShowVehicleNumberSelection(this INavigationService nav, List<Route> sameNameRoutes)
		{
			// The list of same-name routes goes under the Route key from
			// RouteManualSelectionPageParams, so the vehicle page has to read that key.
			var result = await nav.NavigateAsync(NavigationKnown.VehicleManualSelectionPage,
				(NavigationKnown.RouteManualSelectionPageParams.Route, sameNameRoutes));
            CheckResult(result);
        }

		public static async Task ShowMainWithSelectedRoute(this INavigationService nav, RouteState routeState)
		{
            var result = await nav.NavigateAsync(NavigationKnown.MainRoot(NavigationKnown.MainPage),
				(NavigationKnown.VehicleNumberSelectionPageParams.RouteState, routeState));

            CheckResult(result);
        }

        public static async Task ShowMainWithSelectedSubRoute(
			this INavigationService nav, 
			SubRouteManualSelectionType selectionType,
			ActivePass selectedPass,
			Route selectedSubRoute)
		{
            // Reuses the three keys that ShowSubRouteSelectionPage sends, so the main page reads
            // the same names the selection page received.
            var result = await nav.NavigateAsync(NavigationKnown.MainRoot(NavigationKnown.MainPage),
				(NavigationKnown.SubRouteManualSelectionPageParams.SelectionType, selectionType),
				(NavigationKnown.SubRouteManualSelectionPageParams.SelectedPass, selectedPass),
				(NavigationKnown.SubRouteManualSelectionPageParams.SelectedSubRoute, selectedSubRoute));

            CheckResult(result);
        }

		public static async Task ShowDeposit(this INavigationService nav, int regionCode, decimal commission)
		{
			// These keys are literal strings not listed in NavigationKnown, so the deposit page
			// must read exactly Region and Commission.
			var parameters = new NavigationParameters
			{
                {"Region", regionCode},
				{"Commission", commission}
            };

			var result = await nav.NavigateAsync(NavigationKnown.DepositPage, parameters);
			CheckResult(result);
		}

		public static async Task ShowLicense(this INavigationService nav)
		{
			var result = await nav.NavigateAsync(NavigationKnown.LicenseAgreement);
			CheckResult(result);
        }

		public static async Task ShowTicket(this INavigationService nav, Ticket ticket, TicketVmActionOnConfirmation onConfirmationAction)
		{
			// The ticket and the confirmation action travel together as one TicketVmData under the
			// Data key.
			var parameters = new TicketVmData(ticket, onConfirmationAction);
			var navigationParameters = new NavigationParameters
			{
				{NavigationKnown.TicketPageParams.Data, parameters}
			};

			var result = await nav.NavigateAsync(NavigationKnown.TicketPage, navigationParameters);
			CheckResult(result);
		}

		public static async Task ShowTicketCheck(this INavigationService nav, string url)
		{
			var result = await nav.NavigateAsync(NavigationKnown.CheckPage, 
				(NavigationKnown.CheckPageParams.Url, url));
			CheckResult(result);
		}

		public static async Task ShowTicketSymbolDemo(this INavigationService nav)
		{
			// With no leading slash the path is relative to the current page, so the stack is not
			// reset.
			var result = await nav.NavigateAsync($"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.TicketSymbolDemoPage}", animated:_device.IsIosPlatform == false);
            CheckResult(result);
        }

		public static async Task ShowTicketQrCode(this INavigationService nav, Ticket ticket)
		{
			var parameters = new NavigationParameters
            {
                {NavigationKnown.TicketQrCodePageParams.Ticket, ticket}
            };

            var result = await nav.NavigateAsync(NavigationKnown.TicketQrCodePage, parameters);
			CheckResult(result);
        }

		/// <summary>
		/// Passes the phone under the Phone key and navigates through the relative three-segment
		/// path that starts at the navigation page.
		/// </summary>
		public static async Task ShowTickets(this INavigationService nav, string phone)
		{
			var parameters = new NavigationParameters
			{
				{
					NavigationKnown.TicketListPageParams.Phone, phone
				}
			};

			var result = await nav.NavigateAsync(
				$"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.TicketListPage}",
				parameters, animated:_device.IsIosPlatform == false);
			CheckResult(result);
		}

		/// <summary>
		/// Sends the same parameters as ShowTickets but pushes only the list page onto the current
		/// stack.
		/// </summary>
		public static async Task ShowTicketsListNotTop(this INavigationService nav, string phone)
		{
			var parameters = new NavigationParameters
            {
	            {
		            NavigationKnown.TicketListPageParams.Phone, phone
	            }
            };

			var result = await nav.NavigateAsync(NavigationKnown.TicketListPage, parameters, animated:_device.IsIosPlatform == false);
            CheckResult(result);
        }

		public static async Task ShowActivePasses(this INavigationService nav, bool fromMenu)
		{
			// From the menu the relative path is used; otherwise MainRoot rebuilds the stack from
			// the master-detail root with MainPage beneath the list.
			var route = fromMenu ? $"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.ActivePassListPage}" 
				: NavigationKnown.MainRoot($"{NavigationKnown.MainPage}/{NavigationKnown.ActivePassListPage}");

			var result = await nav.NavigateAsync(route, animated:_device.IsIosPlatform == false);
			CheckResult(result);
        }

		public static async Task ShowPassesForBuying(this INavigationService nav, bool fromMenu)
		{
			var route = fromMenu ? $"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.PassesForBuyingPage}"
				: NavigationKnown.MainRoot($"{NavigationKnown.MainPage}/{NavigationKnown.PassesForBuyingPage}");

			var result = await nav.NavigateAsync(route, animated:_device.IsIosPlatform == false);
			CheckResult(result);
		}

		public static async Task ShowReplenishments(this INavigationService nav, bool fromMenu)
		{
			// Outside the menu only the list page is pushed and the root is not rebuilt, unlike
			// ShowActivePasses and ShowPassesForBuying.
			var route = fromMenu ? $"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.ReplenishmentListPage}" 
				: $"{NavigationKnown.ReplenishmentListPage}";

			var result = await nav.NavigateAsync(route, animated:_device.IsIosPlatform == false);
			CheckResult(result);
		}

		public static async Task ShowMain(this INavigationService nav, bool showChooseRegion)
		{
			var navigationParameters = new NavigationParameters()
			{
				{NavigationKnown.MainPageParams.ShowChooseRegion, showChooseRegion}
			};

			// The path is absolute, so the whole stack is replaced by the main page, which
			// receives the region-choice flag.
			var result = await nav.NavigateAsync(NavigationKnown.MainRoot(NavigationKnown.MainPage), navigationParameters);
			CheckResult(result);
        }

		public static async Task ShowSupport(this INavigationService nav)
		{
			var result = await nav.NavigateAsync($"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.SupportPage}", animated:_device.IsIosPlatform == false);
			CheckResult(result);
		}

		public static async Task ShowAccountClosing(this INavigationService nav)
		{
			var result = await nav.NavigateAsync($"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.AccountClosingPage}", animated:_device.IsIosPlatform == false);
            CheckResult(result);
        }

		public static async Task ShowAboutProblem(this INavigationService nav)
		{
			var result = await nav.NavigateAsync($"{NavigationKnown.AboutProblemPage}", animated:_device.IsIosPlatform == false);
			CheckResult(result);
		}

		public static async Task ShowPhoneVerification(this INavigationService nav)
		{
			// Starts a fresh stack under the navigation page. ShowOldPhoneVerification instead
			// pushes its page relative to the current one and passes the phone number and the
			// licence flag.
			var result = await nav.NavigateAsync(NavigationKnown.NavigationRoot(NavigationKnown.TelegramPhoneVerificationPage));
            CheckResult(result);
        }

		public static async Task ShowOldPhoneVerification(this INavigationService nav,
			string phoneNumber, bool isLicenseRead)
		{
			var parameters = new NavigationParameters
			{
				{ NavigationKnown.PhoneVerificationPageParams.PhoneNumber, phoneNumber },
                { NavigationKnown.PhoneVerificationPageParams.IsLicenseRead, isLicenseRead}
            };

			var result = await nav.NavigateAsync(NavigationKnown.PhoneVerificationPage, parameters);		    
			CheckResult(result);
		}

		public static async Task ShowSettings(this INavigationService nav)
		{
			var result = await nav.NavigateAsync($"{NavigationKnown.NavigationPage}/{NavigationKnown.MainPage}/{NavigationKnown.SettingsPage}", animated:_device.IsIosPlatform == false);
            CheckResult(result);
        }

        public static async Task<string> ShowQrScanning(this INavigationService nav, QrCodeScanningVmParams ps)
		{
			// The caller goes on once the scanner page has closed, not inside the page's own handler,
			// so a dialog it shows (an unknown route) is not laid over the closing page.
			var qrTaskCompletionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

			var navigationParameters = new NavigationParameters
			{
                {NavigationKnown.QrCodeScanningPageParams.AwaitedQrCode, qrTaskCompletionSource},
                {NavigationKnown.QrCodeScanningPageParams.Params, ps}
            };

			// Modal, so the scanner opens above the current stack. A failed navigation throws
			// here, before the completion source is awaited.
			var result = await nav.NavigateAsync(NavigationKnown.QrCodeScanningPage, navigationParameters, useModalNavigation: true, animated:_device.IsIosPlatform == false);
			CheckResult(result);

			// Stays pending until the scanner page sets a result, exception or cancellation on the
			// source. RunContinuationsAsynchronously keeps the caller's continuation from running
			// inline inside the page's call that completes the source.
			return await qrTaskCompletionSource.Task;
		}

		public static async Task ShowActivePassSelection(this INavigationService nav)
		{
			var result = await nav.NavigateAsync(NavigationKnown.ActivePassSelectionPage, animated:_device.IsIosPlatform == false);
            CheckResult(result);
        }

		public static async Task ShowPayTypeSelection(this INavigationService nav, bool canBuyTicket)
		{
			var parameters = new NavigationParameters
			{
				{NavigationKnown.PayTypeSelectionPageParams.CanBuyTicket, canBuyTicket}
			};

			var result = await nav.NavigateAsync(NavigationKnown.PayTypeSelectionPage, parameters, animated:_device.IsIosPlatform == false);
			CheckResult(result);
		}

        public static async Task ShowSubRouteSelectionPage(
			this INavigationService nav, SubRouteManualSelectionType selectionType, ActivePass? selectedPass)
        {
			// selectedPass may be null and is still added, so the page sees the key with a null
			// value.
			var parameters = new NavigationParameters
			{
				{NavigationKnown.SubRouteManualSelectionPageParams.SelectionType, selectionType},
				{NavigationKnown.SubRouteManualSelectionPageParams.SelectedPass, selectedPass}
			};

            var result = await nav.NavigateAsync(NavigationKnown.SubRouteManualSelectionPage, parameters, animated:_device.IsIosPlatform == false);

            CheckResult(result);
        }

        public static async Task ShowInStopSelection(this INavigationService nav)
        {
            var result = await nav.NavigateAsync(NavigationKnown.InStopSelectionPage, animated:_device.IsIosPlatform == false);
            CheckResult(result);
        }

		public static async Task ShowOutStopSelection(this INavigationService nav, RouteStop inStop)
		{
			var parameters = new NavigationParameters
			{
				{NavigationKnown.OutStopSelectionPageParams.InStop, inStop}
			};

			var result = await nav.NavigateAsync(NavigationKnown.OutStopSelectionPage, parameters, animated:_device.IsIosPlatform == false);

            CheckResult(result);
        }

		public static async Task ShowMainWithSelectedStops(this INavigationService nav, RouteZone selectionResult)
		{
			var parameters = new NavigationParameters
			{
				{NavigationKnown.OutStopSelectionPageParams.Result, selectionResult}
			};

            // The chosen zone goes under OutStopSelectionPageParams.Result while the stack is
            // rebuilt from MainRoot.
            var result = await nav.NavigateAsync(NavigationKnown.MainRoot(NavigationKnown.MainPage), parameters, animated:_device.IsIosPlatform == false);

            CheckResult(result);
        }

		/// <summary>
		/// A null result counts as success. Otherwise a failure rethrows result.Exception through
		/// ExceptionDispatchInfo, which keeps the exception's original stack trace rather than
		/// starting a new one.
		/// </summary>
		private static void CheckResult(INavigationResult? result)
		{
			if (result is null)
				return;

            if (result.Success)
				return;

			System.Runtime.ExceptionServices.ExceptionDispatchInfo
				.Capture(result.Exception)
				.Throw();
		}
	}
}
