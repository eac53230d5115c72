/*
 * Dialog view model that lists the banks passed in the dialog parameters, sizes the list to fit
 * them and closes as soon as one is picked, handing the chosen bank back under the SelectedBank
 * key. Params holds the parameter keys shared with the code that opens the dialog.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TransportMobileClient.ViewModels
{
    public class BankSelectionDialogVM : BindableBase, IDialogAware
    {
        public bool CanCloseDialog() => true;
        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Banks = parameters.GetValue<List<BankVM>>(Params.Banks);

            // Height allows 60 per row plus 10, with an empty or missing list sized as one row: 3
            // banks give 190, none give 70, and 8 give 490, which is capped at 450.
            int bankCount = Banks == null || Banks.Count == 0 ? 1 : Banks.Count;
            int height = 10 + 60 * bankCount;
            ListHeight = height > 450 ? 450 : height;
        }

        public event Action<IDialogParameters> RequestClose;

        public ICommand CloseCmd => new DelegateCommand(Close);

        private void Close()
        {
            if (RequestClose == null)
            {
                return;
            }

            var parameters = new DialogParameters
            {
                { Params.SelectedBank, SelectedBank }
            };

            RequestClose(parameters);
        }

        public int ListHeight
        {
            get => _listHeight;
            private set => SetProperty(ref _listHeight, value);
        }

        public List<BankVM> Banks
        {
            get => _banks;
            private set => SetProperty(ref _banks, value);
        }

        public BankVM SelectedBank
        {
            get => _selectedBank;
            // Close runs only when the selection actually changes, so picking a bank closes the
            // dialog immediately.
            set => SetProperty(ref _selectedBank, value, Close);
        }

        public static class Params
        {
            public const string Banks = "Banks";
            public const string SelectedBank = "SelectedBank";
        }

        int _listHeight;
        List<BankVM> _banks;
        BankVM _selectedBank;
    }

    public record BankVM(int Number, string Name, string Schema);
}
