/*
 * Backs the main navigation menu: the constructor starts the background worker, begins loading the
 * verified phone number without waiting for it, and subscribes to ticket-cancellation and
 * server-logout events. Each menu command wraps one navigation call, most of them inside Busy.Run
 * with an error log. Logout can come from the menu, which asks for confirmation, or from either
 * event, which skips it; it stops the worker, clears user data and stored replenishments, resets
 * state and opens phone verification. The _isLoggedOut flag shared by both handlers keeps later
 * events from starting another logout, and Destroy removes the subscriptions.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Services.Workers;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    public partial class MainMasterDetailVM : ViewModelBase, IDestructible
    {
        private static readonly NLog.ILogger Log = Logs.Get<MainMasterDetailVM>();

        private readonly IUserDataStorage _userData;
        private readonly IBackgroundTaskManagerActor _worker;
        private readonly SqliteRepository _rep;
        private readonly SubscriptionList _subscriptions;

        public string PhoneNumber { get; private set; }


        /// <summary>
        /// Set by either event handler once a logout is decided, after which both handlers return
        /// at once. It only ever moves from false to true, so it stays true for the life of this
        /// instance.
        /// </summary>
        private bool _isLoggedOut;


        public MainMasterDetailVM(CommonServices commonServices, IUserDataStorage userData,
            IBackgroundTaskManagerActor worker, SqliteRepository rep)
            : base(commonServices)
        {
            _userData = userData;
            _worker = worker;
            _rep = rep;

            // LoadPhoneNumber is async void, so the constructor goes on before the number arrives.
            // PhoneNumber stays null until loading finishes, and stays null if loading fails.
            LoadPhoneNumber();

            Log.Debug("MainMasterDetailVM(): starting background services");
            _worker.Start();

            // Both subscriptions are kept in one list so Destroy can remove them together.
            _subscriptions = SubscriptionList.New(
                Events.SubscribeUI<TicketCancelledEvent>(OnTicketCancelled),
                Events.SubscribeUI<LogoutMandatedByServerEvent>(OnLogoutMandatedByServer));
        }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        /// <summary>
        /// An async void method has no task to carry an exception back to the caller, so failures
        /// are caught and logged here.
        /// </summary>
        private async void LoadPhoneNumber()
        {
            try
            {
                PhoneNumber = await _userData.GetVerifiedPhoneNumber();
            }
            catch (Exception e)
            {
                Log.Error(e, "PhoneNumber retrieval failed");
            }
        }

        private async void OnLogoutMandatedByServer(LogoutMandatedByServerEvent ev)
        {
            try
            {
                if (_isLoggedOut)
                    return;

                // Set before the dialog is awaited, so an event arriving while the dialog is open
                // returns at the check above instead of showing a second dialog.
                _isLoggedOut = true;
                await Dialogs.ShowError(ev.Reason);
                await LogoutNoConfirmation();
            }
            catch (Exception e)
            {
                Log.Error(e, "Не удалось выполнить логаут по требованию сервера");
            }
        }

        private async void OnTicketCancelled(TicketCancelledEvent ev)
        {
            try
            {
                if (_isLoggedOut)
                    return;

                // Only a cancellation that demands logout blocks later events. With ShouldLogout
                // false the error is shown and later cancellations can still show their own.
                _isLoggedOut = ev.ShouldLogout;
                // Picks the noun for the message: the pass word when the ticket is a pass for
                // buying, otherwise the ticket word.
                var ticketName = ev.Ticket.IsPassForBuying ? "проездного" : "билета";
                await Dialogs.ShowError($"Ошибка оформления {ticketName}.\n{ev.Reason}");

                if (ev.ShouldLogout)
                    await LogoutNoConfirmation();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обработки события отмены билета");
            }
        }

#pragma warning disable 4014

        #region Commands

        /// <summary>
        /// Each read of this property builds a new command object, and the other command properties
        /// below do the same.
        /// </summary>
        public ICommand ShowMainPageCmd => new DelegateCommandAsync(ShowMainPage);

        private Task ShowMainPage()
        {
            return Busy.Run(() => Navigation.ShowMain(false), ex => Log.Error(ex, "Ошибка перехода на главный экран"));
        }

        public ICommand ShowTicketsCmd => new DelegateCommandAsync(ShowTickets);

        private Task ShowTickets()
        {
            // Passes whatever PhoneNumber holds at tap time, which is null if loading has not
            // finished or has failed.
            return Busy.Run(() => Navigation.ShowTickets(PhoneNumber),
                ex => Log.Error(ex, "Ошибка перехода на экран со списком билетов"));
        }

        public ICommand ShowActivePassesCmd => new DelegateCommandAsync(ShowActivePasses);

        private Task ShowActivePasses()
        {
            return Busy.Run(() => Navigation.ShowActivePasses(true),
                ex => Log.Error(ex, "Ошибка перехода на экран со списком действующих проездных"));
        }

        public ICommand ShowPassesForBuyingCmd => new DelegateCommandAsync(ShowPassesForBuying);

        private async Task ShowPassesForBuying()
        {
            // Tariffs are checked before navigating. If they are not loaded, only the no-tariffs
            // error is shown and no page opens.
            if (await _rep.KeyValues.AreTariffsLoaded())
            {
                await Busy.Run(() => Navigation.ShowPassesForBuying(true),
                    ex => Log.Error(ex, "Ошибка перехода на экран со списком проездных для покупки"));
            }
            else
            {
                await Dialogs.ShowNoTariffsError(Log);
            }
        }

        public ICommand ShowReplenishmentsCmd => new DelegateCommandAsync(ShowReplenishments);

        private Task ShowReplenishments()
        {
            return Busy.Run(() => Navigation.ShowReplenishments(true),
                ex => Log.Error(ex, "Ошибка перехода на экран истории пополнений"));
        }

        public ICommand ShowSupportCmd => new DelegateCommandAsync(ShowSupport);

        /// <summary>
        /// Unlike most commands this one has no busy indicator and no error logging here, and
        /// neither do CloseAccount and ShowTicketSymbolDemo.
        /// </summary>
        private Task ShowSupport() => Navigation.ShowSupport();

        public ICommand CloseAccountCmd => new DelegateCommandAsync(CloseAccount);

        private Task CloseAccount() => Navigation.ShowAccountClosing();
        
        public ICommand ShowSettingsCmd => new DelegateCommandAsync(ShowSettings);

        private async Task ShowSettings()
        {
            await Busy.Run(() => Navigation.ShowSettings(),
                ex => Log.Error(ex, "Ошибка перехода на экран настроек"));
        }

        public ICommand ShowTicketSymbolDemoCmd => new DelegateCommandAsync(ShowTicketSymbolDemo);

        private Task ShowTicketSymbolDemo() => Navigation.ShowTicketSymbolDemo();

        public ICommand LogoutCmd => new DelegateCommandAsync(LogoutWithConfirmation);

        private Task LogoutNoConfirmation()
        {
            return Logout(false);
        }

        private Task LogoutWithConfirmation()
        {
            return Logout(true);
        }

        /// <summary>
        /// Confirmation is skipped for server-forced logout. A busy screen makes the rider's own
        /// logout return at once; a forced logout goes ahead.
        /// </summary>
        private async Task Logout(bool shouldConfirmLogout)
        {
            if (IsBusy && shouldConfirmLogout)
                return;

            try
            {
                if (shouldConfirmLogout &&
                    !await Dialogs.AskYesNo("Вы уверены, что хотите выйти?\nПосле выхода необходимо снова " +
                                            "будет подтвердить телефон."))
                {
                    return;
                }

                // Busy.Hide is called only in the catch block. On success the method ends with
                // navigation to phone verification and no Hide call.
                await Busy.Show("Выход...");

                Log.Debug("Logout(): stopping background services");
                // The worker, started in the constructor, is stopped before any stored data is
                // cleared.
                _worker.Stop();

                await _userData.ClearUserData();
                await _rep.Replenishments.DeleteAll();
                State.ResetMain();

                await Navigation.ShowPhoneVerification();

                Log.Debug("Logged out");
            }
            catch (Exception e)
            {
                Log.Error(e, "Не удалось выполнить выход");
                // Steps done before a failure are not undone. For example, the worker may already
                // be stopped while user data is still present.
                await Busy.Hide();
            }
        }

#pragma warning restore 4014

        #endregion
    }
}
