/*
 * Fills the Prism container for the app in five groups: navigation pages, dialogs with their view
 * models, an HTTP client factory, two registrations made directly on DryIoc, and the remaining
 * services. Singletons share one instance across the app. Plain Register entries, which include
 * the server client, the admin service and the interactors, give a new instance on each resolve.
 * It runs once, from App.RegisterTypes, after the storage and IApp instances are registered.
 */
using DryIoc;
using Prism.DryIoc;
using Prism.Ioc;
using Server.Client;
using System;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Features.Registration;
using TransportMobileClient.Services;
using TransportMobileClient.Services.BankList;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Services.Scanner;
using TransportMobileClient.Services.Support;
using TransportMobileClient.Services.Workers;
using TransportMobileClient.Services.Workers.ActivePasses;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels;
using TransportMobileClient.ViewModels.Main;
using TransportMobileClient.Views;

namespace TransportMobileClient
{
    internal static class DependencyConfig
    {
        public static void RegisterTypes(this IContainerRegistry ioc)
        {
            // The five groups run inside a timer that prints the total elapsed time to the
            // console.
            using (ExecTimer.Start(t => Console.WriteLine($"RegisterTypes() elapsed={t.ElapsedMs}ms")))
            {
                ioc.RegisterForNavigation();
                ioc.RegisterDialogs();
                ioc.RegisterHttpClientFactory();
                ioc.RegisterWithDryIoc();
                ioc.RegisterOther();
            }
        }

        private static void RegisterDialogs(this IContainerRegistry ioc)
        {
            // InfoDialog is registered without an explicit view model type; the other dialogs are
            // paired with theirs.
            ioc.RegisterDialog<TransportMobileClient.Views.InfoDialog>();
            ioc.RegisterDialog<RegionSelectionDialog, RegionSelectionDialogVM>();
            ioc.RegisterDialog<PassBuyingConfirmationDialog, PassBuyingConfirmationDialogVM>();
            ioc.RegisterDialog<BankSelectionDialog, BankSelectionDialogVM>();
        }

        private static void RegisterHttpClientFactory(this IContainerRegistry ioc)
        {
            // Registers the default only when no factory exists yet, so an earlier registration,
            // such as one from the platform initializer, is kept.
            if (!ioc.IsRegistered<IHttpClientFactory>())
            {
                ioc.RegisterSingleton<IHttpClientFactory, DefaultHttpClientFactory>();
            }
        }

        private static void RegisterWithDryIoc(this IContainerRegistry ioc)
        {
            // Эти реализации регистрятся тут, чтобы предотвратить регистрацию из Server.Client и из Prism.DryIoc
            ioc.GetContainer().Register<IUserDataStorage, UserDataStorage>(Reuse.Singleton);
            // RegisterMapping makes ISignatureKeyProvider resolve through the IUserDataStorage
            // registration, so both interfaces share the same singleton.
            ioc.GetContainer().RegisterMapping<ISignatureKeyProvider, IUserDataStorage>();
        }

        private static void RegisterOther(this IContainerRegistry ioc)
        {
            // Transient worker; only the actor that App pauses and resumes is a singleton.
            ioc.Register<IBackgroundServerWorker, BackgroundTaskManager>();
            ioc.RegisterSingleton<IBackgroundTaskManagerActor, BackgroundTaskManagerActor>();
            ioc.Register<IBarcodeScanner, BarcodeScanner>();
            ioc.RegisterSingleton<IDeviceTime, DeviceTime>();
            ioc.RegisterSingleton<IDevice, MyDevice>();
            ioc.RegisterSingleton<IRsaKeyGenerator, RsaKeyGenerator>();
            ioc.RegisterSingleton<IDeviceMetricsProvider, DeviceMetricsProvider>();
            // A separate singleton registration for the concrete type, distinct from the
            // IUserDataStorage one made directly on DryIoc.
            ioc.RegisterSingleton<UserDataStorage>();
            ioc.RegisterSingleton<ISignService, SignService>();
            ioc.RegisterSingleton<SqliteRepository>();
            ioc.RegisterSingleton<ViewModelState>();
            ioc.RegisterSingleton<ITestFlagStorage, TestFlagStorage>();
            ioc.RegisterSingleton<ILauncher, MyLauncher>();
            ioc.RegisterSingleton<IEvents, TransportMobileClient.Events.Events>();
            // Transient; App resolves it once and keeps the instance in a field so it can stop it
            // later.
            ioc.Register<HttpAdministrationService>();
            ioc.Register<IServerClient, ServerClient>();
            ioc.Register<ILogsReader, LogsReader>();
            // Singleton, so App.IsDialogShown reads the same dialog state that the pages change.
            ioc.RegisterSingleton<IAppDialogService, AppDialogService>();
            ioc.Register<SaveSelectedRouteRegionIdIfNew>();
            // Timer factory, task helper and the interactors below are all transient, so each
            // consumer gets its own instance.
            ioc.Register<IMyTimerFactory, MyTimerFactory>();
            ioc.Register<ITasking, Tasking>();
            ioc.Register<IMainBuyPassInteractor, MainBuyPassInteractor>();
            ioc.Register<ISetAutoReplenishmentInteractor, SetAutoReplenishmentInteractor>();
            ioc.Register<IGroupTicketsByDateInteractor, GroupTicketsByDateInteractor>();
            ioc.Register<ILoadReplenishmentGroupsInteractor, LoadReplenishmentGroupsInteractor>();
            // Transient, so each resolve gets a new cache instance.
            ioc.Register<IActivePassesWorkerCache, ActivePassesWorkerCache>();
            ioc.Register<ILoadActivePassesInteractor, LoadActivePassesInteractor>();
            ioc.Register<ILoadPassesForBuyingInteractor, LoadPassesForBuyingInteractor>();
            ioc.Register<IPassForBuyingSelector, PassForBuyingSelector>();
            ioc.Register<IGetPassForPaymentInteractor, GetPassForPaymentInteractor>();
            ioc.Register<IGetActivePassWithOverlappingDatesInteractor, GetActivePassWithOverlappingDatesInteractor>();
            ioc.Register<ISendSbpSubscriptionToServerInteractor, SendSbpSubscriptionToServerInteractor>();
            ioc.Register<IBankListLoader, BankListLoader>();
            ioc.Register<IRegistrationInteractor, RegistrationInteractor>();
        }
    }
}
