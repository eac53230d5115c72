/*
 * Prism dialog view model that shows a pass's name, price, routes and direct-payment flag, copied
 * from the PassForBuyingConfirmationArgs parameter when the dialog opens. Both commands close it
 * through RequestClose with one boolean under the Result.Yes key: true from BuyPassCmd, false from
 * CloseCmd. The setters are private, so only OnDialogOpened changes the shown values.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Windows.Input;

namespace TransportMobileClient.ViewModels
{
    public class PassBuyingConfirmationDialogVM : BindableBase, IDialogAware
    {
        public static class Result
        {
            /// <summary>
            /// nameof makes the key the string "Yes", under which callers read the choice.
            /// </summary>
            public static string Yes = nameof(Yes);
        }

        private string _name;
        private decimal _price;
        private string _routes;
        private bool _isDirectPayment;

        #region --IDialogAware impl--

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The caller must store the args under the name of their type as the key.
            var param = parameters.GetValue<PassForBuyingConfirmationArgs>(nameof(PassForBuyingConfirmationArgs));
            Name = param.Name;
            Price = param.Price;
            Routes = param.Routes;
            IsDirectPayment = param.IsDirectPayment;
        }

        public event Action<IDialogParameters> RequestClose;

        #endregion
        #region --Interaction logic--

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand CloseCmd => new DelegateCommand(Close);

        private void Close() => CloseWithResult(false);

        public ICommand BuyPassCmd => new DelegateCommand(BuyPass);

        private void BuyPass() => CloseWithResult(true);

        /// <summary>
        /// If nothing handles RequestClose, nothing happens and the dialog stays open.
        /// </summary>
        private void CloseWithResult(bool yes)
            => RequestClose?.Invoke(new DialogParameters { { Result.Yes, yes } });

        #endregion
        #region --Public properties--

        public string Name
        {
            get => _name;
            private set => SetProperty(ref _name, value);
        }

        public decimal Price
        {
            get => _price;
            private set => SetProperty(ref _price, value);
        }

        public string Routes
        {
            get => _routes;
            private set => SetProperty(ref _routes, value);
        }

        public bool IsDirectPayment
        {
            get => _isDirectPayment;
            private set => SetProperty(ref _isDirectPayment, value);
        }

        #endregion
    }
}
