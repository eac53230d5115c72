/*
 * Registers the app's pages with Prism's container so that navigation can create them by name.
 * Each call pairs a view with the view model that Prism attaches as its binding context. This must
 * run while types are being registered, before any navigation to these pages.
 */
using Prism.Ioc;
using TransportMobileClient.Features.StopSelection;
using TransportMobileClient.Features.Registration.PhoneVerification;
using TransportMobileClient.Features.Registration.TelegramPhoneVerification;
using TransportMobileClient.ViewModels;
using TransportMobileClient.ViewModels.Main;
using TransportMobileClient.Views;

namespace TransportMobileClient
{
    internal static class NavigationConfig
    {
        /// <summary>
        /// This is an extension method, so the app's registration code can call it directly on its
        /// IContainerRegistry.
        /// </summary>
        public static void RegisterForNavigation(this IContainerRegistry ioc)
        {
            ioc.RegisterForNavigation<DepositPage, DepositVM>();
            ioc.RegisterForNavigation<ErrorPage, ErrorVM>();
            ioc.RegisterForNavigation<IndicatorPopup, IndicatorPopupVM>();
            ioc.RegisterForNavigation<LicensePage, LicenseVM>();
            ioc.RegisterForNavigation<MainMasterDetailPage, MainMasterDetailVM>();
            ioc.RegisterForNavigation<MainPage, MainVM>();
            // Registered without a view model, so this page gets no view model from this
            // registration.
            ioc.RegisterForNavigation<AppNavigationPage>();
            // The full namespace ties the name to the type in the PhoneVerification feature, even
            // though the TelegramPhoneVerification namespace is imported too.
            ioc.RegisterForNavigation<Features.Registration.PhoneVerification.PhoneVerificationPage, PhoneVerificationVM>();
            ioc.RegisterForNavigation<TelegramPhoneVerificationPage, TelegramPhoneVerificationVM>();
            ioc.RegisterForNavigation<TicketListPage, TicketListVM>();
            ioc.RegisterForNavigation<TicketPage, TicketVM>();
            ioc.RegisterForNavigation<TicketQrCodePage, TicketQrCodeVM>();
            ioc.RegisterForNavigation<TicketSymbolDemoPage, TicketSymbolDemoVM>();
            ioc.RegisterForNavigation<CheckPage, CheckVM>();
            ioc.RegisterForNavigation<AboutProblemPage, AboutProblemVM>();
            ioc.RegisterForNavigation<SupportPage, SupportVM>();
            ioc.RegisterForNavigation<RouteManualSelectionPage, RouteManualSelectionVM>();
            ioc.RegisterForNavigation<VehicleManualSelectionPage, VehicleManualSelectionVM>();
            ioc.RegisterForNavigation<SettingsPage, SettingsVM>();
            ioc.RegisterForNavigation<ReplenishmentListPage, ReplenishmentListVM>();
            ioc.RegisterForNavigation<ActivePassListPage, ActivePassListVM>();
            ioc.RegisterForNavigation<PassesForBuyingPage, PassesForBuyingVM>();
            ioc.RegisterForNavigation<AccountClosingPage, AccountClosingVM>();
            ioc.RegisterForNavigation<QrCodeScanningPage, QrCodeScanningVM>();
            ioc.RegisterForNavigation<ActivePassSelectionPage, ActivePassSelectionVM>();
            ioc.RegisterForNavigation<SubRouteManualSelectionPage, SubRouteManualSelectionVM>();
            ioc.RegisterForNavigation<PayTypeSelectionPage, PayTypeSelectionVM>();
            ioc.RegisterForNavigation<InStopSelectionPage, InStopSelectionVM>();
            ioc.RegisterForNavigation<OutStopSelectionPage, OutStopSelectionVM>();
        }
    }
}
