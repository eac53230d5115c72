/*
 * Turns Prism's callback-based dialogs into awaitable tasks for view models. Each dialog method
 * hides the soft keyboard, shows a named dialog with a parameter set, and returns the task of a
 * TaskCompletionSource that the dialog's close callback completes. The close callback either
 * passes on the dialog's result or faults the task with the dialog's exception. IsDialogShown is
 * set while a Prism dialog is open and cleared by its close callback, so callers can check whether
 * a dialog is showing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TransportMobileClient.Features.Registration.PhoneVerification;
using TransportMobileClient.Features.Registration.TelegramPhoneVerification;
using TransportMobileClient.Services;
using TransportMobileClient.ViewModels;
using TransportMobileClient.ViewModels.Main;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace TransportMobileClient
{
    /// <summary>
    /// IPageDialogService backs the plain yes/no prompt, and IDialogService backs the custom
    /// dialogs that are looked up by registered name.
    /// </summary>
    internal class AppDialogService : IAppDialogService
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IDialogService _dialogService;
        private readonly IKeyboard _keyboard;

        public AppDialogService(IPageDialogService pageDialogService, IDialogService dialogService, IKeyboard keyboard)
        {
            _pageDialogService = pageDialogService;
            _dialogService = dialogService;
            _keyboard = keyboard;
        }

        /// <summary>
        /// Only ShowDialog, ShowRegionSelection, ShowPassBuyingConfirmation and ShowBankSelection
        /// change this flag; AskYesNo leaves it as it is.
        /// </summary>
        public bool IsDialogShown { get; private set; }

        public Task ShowInfo(string message)
        {
            return ShowDialog(message, false);
        }

        public Task ShowError(string message)
        {
            return ShowDialog(message, true);
        }

        /// <summary>
        /// Info and error dialogs share the "InfoDialog" view, and the IsErrorMessage flag selects
        /// between the two styles.
        /// </summary>
        private Task ShowDialog(string message, bool isError)
        {
            IsDialogShown = true;

            // The keyboard is hidden first so it does not stay over the dialog.
            _keyboard.HideKeyboard();

            var tcs = new TaskCompletionSource<object>();

            _dialogService.ShowDialog("InfoDialog", new DialogParameters
                {
                        {"Message", message},
                        {"IsErrorMessage", isError},
                        {"Header", "Ваш Билет"},
                },
                r =>
                {
                    IsDialogShown = false;

                    // A close without an exception completes the task with null; otherwise
                    // awaiting the task rethrows the dialog's exception.
                    if (r.Exception == null)
                    {
                        tcs.SetResult(null);
                    }
                    else
                    {
                        tcs.SetException(r.Exception);
                    }
                });

            return tcs.Task;
        }

        public Task<bool> AskYesNo(string message)
        {
            _keyboard.HideKeyboard();

            return _pageDialogService.ShowYesNo(message);
        }

        public Task<RegionVM> ShowRegionSelection(List<RegionVM> regions, bool canCancel)
        {
            IsDialogShown = true;

            _keyboard.HideKeyboard();

            var tcs = new TaskCompletionSource<RegionVM>();

            var d = new DialogParameters
            {
                { "Regions", regions },
                { "CanCancel", canCancel },
            };

            _dialogService.ShowDialog("RegionSelectionDialog", d,
                r =>
                {
                    IsDialogShown = false;

                    if (r.Exception == null)
                    {
                        // When the dialog closes without a "SelectedRegion" value, for example on
                        // cancel, the caller receives null rather than an exception.
                        tcs.SetResult(r.Parameters.TryGetValue<RegionVM>("SelectedRegion", out var region) ? region : null);
                    }
                    else
                    {
                        tcs.SetException(r.Exception);
                    }
                });

            return tcs.Task;
        }

        public Task<bool> ShowPassBuyingConfirmation(PassForBuyingConfirmationArgs args)
        {
            IsDialogShown = true;

            _keyboard.HideKeyboard();

            var tcs = new TaskCompletionSource<bool>();

            var d = new DialogParameters
            {
                { "PassForBuyingConfirmationArgs", args },
            };

            _dialogService.ShowDialog("PassBuyingConfirmationDialog", d,
                r =>
                {
                    IsDialogShown = false;

                    if (r.Exception == null)
                    {
                        // The confirmation is read under the key
                        // PassBuyingConfirmationDialogVM.Result.Yes, so the dialog view model must
                        // set its answer under that same key.
                        tcs.SetResult(r.Parameters.GetValue<bool>(PassBuyingConfirmationDialogVM.Result.Yes));
                    }
                    else
                    {
                        tcs.SetException(r.Exception);
                    }
                });

            return tcs.Task;
        }

        public Task<BankVM> ShowBankSelection(List<BankVM> banks)
        {
            IsDialogShown = true;

            _keyboard.HideKeyboard();

            var tcs = new TaskCompletionSource<BankVM>();

            var d = new DialogParameters
            {
                { "Banks", banks },
            };

            _dialogService.ShowDialog("BankSelectionDialog", d,
                r =>
                {
                    IsDialogShown = false;

                    if (r.Exception == null)
                    {
                        // When the dialog closes without a "SelectedBank" value, the result is
                        // null.
                        tcs.SetResult(r.Parameters.TryGetValue<BankVM>("SelectedBank", out var bank) ? bank : null);
                    }
                    else
                    {
                        tcs.SetException(r.Exception);
                    }
                });

            return tcs.Task;
        }
    }
}
