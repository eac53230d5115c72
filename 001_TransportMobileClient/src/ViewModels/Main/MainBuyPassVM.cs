/*
 * View model for a pass-purchase panel: a caller hands it a pass, calls Update() to copy the
 * pass's name and price and show the panel only when a pass is set, then calls Update(balance) to
 * choose the payment icon. The buy command hands the pass and current route state to the
 * interactor, which shares the busy indicator given to SetParentBusyVM.
 */
using System;
using System.Windows.Input;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels.Main
{
    public class MainBuyPassVM : ViewModelBase
    {
        private const string PassImage = "resource://TransportMobileClient.Resources.PassPay.svg";
        private const string SbpImage = "resource://TransportMobileClient.Resources.SbpWhiteNoText.svg";

        private readonly IMainBuyPassInteractor _buyPassInteractor;
        private Pass _passForBuying;

        public event Action IsVisibleChanged;

        public MainBuyPassVM(CommonServices commonServices, IMainBuyPassInteractor buyPassInteractor) : base(commonServices)
        {
            _buyPassInteractor = buyPassInteractor;
        }

        public void SetParentBusyVM(BusyVM busy)
        {
            Busy = busy;
            _buyPassInteractor.SetBusyVM(busy);
        }

        bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            private set
            {
                SetProperty(ref _isVisible, value);
                // Raised on every assignment, regardless of what SetProperty does with an
                // unchanged value.
                IsVisibleChanged?.Invoke();
            }
        }

        string _info;
        public string Info
        {
            get => _info;
            private set { SetProperty(ref _info, value); }
        }

        decimal _price;
        public decimal Price
        {
            get => _price;
            private set { SetProperty(ref _price, value); }
        }

        string _imagePath;
        public string ImagePath
        {
            get => _imagePath;
            private set { SetProperty(ref _imagePath, value); }
        }

        public void SetPassForBuying(Pass passForBuying)
        {
            _passForBuying = passForBuying;
        }

        public void Update()
        {
            bool visible = _passForBuying != null;
            if (visible)
            {
                Info = _passForBuying.Name;
                Price = _passForBuying.Price;
            }

            IsVisible = visible;
        }

        public void Update(decimal balance)
        {
            // Relies on Update() having set visibility first; while hidden it returns before
            // reading the pass.
            if (!IsVisible) return;

            // Example: price 50 and balance 30 give the SBP icon; balance 80 with PayBySbp false
            // gives the pass icon.
            ImagePath = balance < _passForBuying.Price || _passForBuying.PayBySbp
                        ? SbpImage : PassImage;
        }

        public ICommand BuyPassCmd
        {
            get => new DelegateCommandAsync(
                () => _buyPassInteractor.Run(State.MainVM.RouteState, _passForBuying, TicketVmActionOnConfirmation.Back, DateTimeOffset.Now));
        }
    }
}
