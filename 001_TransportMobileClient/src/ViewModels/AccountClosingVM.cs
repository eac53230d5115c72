/*
 * Closes the user's account on the server after a yes/no confirmation, then logs the device out
 * locally. Send runs CloseAccount before Logout, so local data is cleared only after the server
 * call has returned without throwing. A server error or any other exception leaves local state
 * untouched and shows an error dialog. Logout stops background work, wipes user data and stored
 * replenishments, resets the main-screen state and routes to phone verification.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using Prism.Navigation;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Services.Workers;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using NLog;

namespace TransportMobileClient.ViewModels
{
    public class AccountClosingVM : ViewModelBase
    {
        private readonly IServerClient           _server;
        private readonly IUserDataStorage        _userDataStorage;
        private readonly SqliteRepository        _rep;
        private readonly IUserDataStorage        _userData;
        private readonly IBackgroundTaskManagerActor _worker;

        public AccountClosingVM(CommonServices              commonServices,
                                IServerClient               server,
                                IUserDataStorage            userDataStorage,
                                SqliteRepository            rep,
                                IUserDataStorage            userData,
                                IBackgroundTaskManagerActor worker)
            : base(commonServices)
        {
            _server        = server;
            _userDataStorage = userDataStorage;
            _rep             = rep;
            _userData        = userData;
            _worker          = worker;
        }

        public ICommand SendCmd => new DelegateCommandAsync(Send);

        private static readonly NLog.ILogger Log = Utils.Logs.Get<AccountClosingVM>();

        private async Task Send()
        {
            if(IsBusy)
                return;

            try
            {
                // The confirmation comes before ShowBusy, so declining returns without a busy
                // indicator to hide.
                if(!await Dialogs.AskYesNo("Вы действительно хотите закрыть аккаунту и вывести средства?"))
                    return;

                await ShowBusy("Производится закрытие аккаунта...");

                await CloseAccount();
                // On success Logout hides the busy indicator itself before navigating, so no
                // HideBusy follows here.
                await Logout();

                await Dialogs.ShowInfo("Ваш аккаунт закрыт." + Environment.NewLine + "Благодарим за использование мобильного приложения Ваш Билет.");
            }
            catch (ResponseErrorException ex)
            {
                Log.Error(ex, "Ошибка закрытия аккаунта");

                await HideBusy();
                await Dialogs.ShowError(ex.ErrorDescription);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибказакрытия аккаунта");

                await HideBusy();
                await Dialogs.ShowError("Нет связи с сервером");
            }
        }

        private async Task Logout()
        {
            Log.Debug($"Logout(): stopping background services");
            // Background work is stopped before any stored data is cleared below.
            _worker.Stop();

            await _userData.ClearUserData();
            await _rep.Replenishments.DeleteAll();
            // Resets the shared main-screen state so the next signed-in session does not start
            // from the old one.
            State.ResetMain();

            await HideBusy();
            await Navigation.ShowPhoneVerification();
        }

        private async Task CloseAccount()
        {
            var phoneNumber = await _userDataStorage.GetVerifiedPhoneNumber();

            var tariffsVersion = await _rep.KeyValues.GetTariffsVersion();

            // Passes CancellationToken.None, so the request cannot be cancelled from here. The
            // message text is fixed and not taken from the user.
            await _server.CloseAccount(
                request: new CloseAccountRequest
                {
                    PhoneNumber       = phoneNumber,
                    DeviceTime        = DateTimeOffset.Now,
                    TariffsFileVersion = tariffsVersion,
                    MessageFromUser   = "ХВАТИТ!!!1!"
                }, CancellationToken.None);
        }
    }
}
