/*
 * Handles startup errors in two parts: ErrorVM shows the text passed under the ErrorText key and
 * lets the user quit, while FirstPageNavigator picks the first page and falls back to the error
 * page when opening it fails. WhenNormal navigates to the main page for a user with a verified
 * phone number and to phone verification otherwise. A failed result or a thrown exception both end
 * in WhenException, which makes the error page the navigation root with the full exception text.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;

namespace TransportMobileClient.ViewModels
{
    public class ErrorVM : ViewModelBase, IInitialize
    {
        public ErrorVM(
            CommonServices commonServices,
            IApp app
        ) : base(commonServices)
        {
            _app = app;
        }

        public void Initialize(INavigationParameters ps)
        {
            ErrorText = ps.GetValue<string>("ErrorText");
        }

        public string ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value);
        }

        public ICommand QuitCmd => new DelegateCommand(() =>
        {
            _app.Kill();
        });

        readonly IApp _app;
        string _errorText;
    }

    internal class FirstPageNavigator
    {
        public FirstPageNavigator(INavigationService navService)
        {
            _navService = navService;
        }
        /// <summary>
        /// The ErrorText key here is the one ErrorVM.Initialize reads.
        /// </summary>
        public Task WhenException(Exception ex) =>
            _navService.NavigateAsync(NavigationKnown.NavigationRoot("ErrorPage"), new NavigationParameters
            {
                { "ErrorText", ex.ToString() }
            });
        public async Task WhenNormal(Storage.IUserDataStorage userStorage)
        {
            Exception ex = null;

            try
            {
                // A failed result does not throw, so its exception is taken from the result;
                // thrown errors are caught and handled the same way.
                INavigationResult result = await Navigate(userStorage);
                if (result.Success)
                {
                    Log.Debug("First page successfully navigated");
                }
                else
                {
                    ex = result.Exception;
                }
            }
            catch (Exception caughtEx)
            {
                Log.Fatal(caughtEx, "Ошибка открытия певого экрана");
                ex = caughtEx;
            }

            if (ex != null)
            {
                await WhenException(ex);
            }
        }

        async Task<INavigationResult> Navigate(Storage.IUserDataStorage userStorage)
        {
            if (await userStorage.HasVerifiedPhoneNumber())
            {
                return await _navService.NavigateAsync(NavigationKnown.MainRoot("MainPage"));
            }

            return await _navService.NavigateAsync(NavigationKnown.NavigationRoot("TelegramPhoneVerificationPage"));
        }

        readonly INavigationService _navService;
        static readonly NLog.ILogger Log = Utils.Logs.Get<FirstPageNavigator>();
    }
}
