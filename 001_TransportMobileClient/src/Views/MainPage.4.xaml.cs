using System.Timers;
using System.Windows.Input;
using TransportMobileClient.DAL.Services;
using TransportMobileClient.ViewModels;
using TransportMobileClient.ViewModels.Main;
using TransportMobileClient.Views;
using Server.Models;
using TransportMobileClient.Interfaces;
using TransportMobileClient.Events;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    public partial class MainPage : BaseContentPage
    {
        #region Платежи

        /// <summary>
        /// Отображается ли у водителя кнопка "Оплатить пассажиру по СБП"
        /// </summary>
        public bool IsPayBySbpVisible
        {
            // Reads through to the route view model, so the button stays hidden (false) until both
            // ViewModel and RouteVM exist.
            get => ViewModel?.RouteVM?.IsPayBySbpVisible ?? false;
            set
            {
                var vm = ViewModel?.RouteVM;
                // With no route view model the value is dropped, not stored, so a later read still
                // returns false.
                if (vm is null) return;

                vm.IsPayBySbpVisible = value;
            }
        }
        /// <summary>
        /// Заголовок кнопки оплаты проездным
        /// </summary>
        public string PayWithPassText
        {
            // Returns null while the route view model is missing, so a bound label shows no text.
            get => ViewModel?.RouteVM?.PayWithPassText;
            set
            {
                var vm = ViewModel?.RouteVM;
                if (vm is null) return;

                vm.PayWithPassText = value;
            }
        }
        /// <summary>
        /// Команда нажатия на кнопку оплаты проездным
        /// </summary>
        public ICommand PayCmd => ViewModel?.RouteVM?.PayCmd;
        /// <summary>
        /// Отображается ли у водителя кнопка "Оплатить проездным"
        /// </summary>
        public bool IsPayWithPassVisible
        {
            // Reads false while ViewModel or RouteVM is null, the same rule as the other
            // visibility flags.
            get => ViewModel?.RouteVM?.IsPayWithPassVisible ?? false;
            set
            {
                var vm = ViewModel?.RouteVM;
                if (vm is null) return;

                vm.IsPayWithPassVisible = value;
            }
        }
        /// <summary>
        /// Открывает выбор проездного, по которому будет производиться оплата
        /// </summary>
        public ICommand ShowActivePassSelectionCmd => ViewModel?.RouteVM?.ShowActivePassSelectionCmd;
        /// <summary>
        /// Отображается ли у водителя кнопка "Средства оплаты"
        /// </summary>
        public bool IsPassSelectionVisible
        {
            // Reads false until the route view model exists, so the "Средства оплаты" button
            // starts hidden.
            get => ViewModel?.RouteVM?.IsPassSelectionVisible ?? false;
            set
            {
                var vm = ViewModel?.RouteVM;
                if (vm is null) return;

                vm.IsPassSelectionVisible = value;
            }
        }
        /// <summary>
        /// Открывает выбор способа оплаты
        /// </summary>
        public ICommand ShowPayTypeSelectionCmd => ViewModel?.RouteVM?.ShowPayTypeSelectionCmd;
        
        /// <summary>
        /// Отображается ли у водителя кнопка выбора способа оплаты
        /// </summary>
        public bool IsPayTypeSelectionVisible
        {
            // Reads false until the route view model exists, so the payment method button starts
            // hidden.
            get => ViewModel?.RouteVM?.IsPayTypeSelectionVisible ?? false;
            set
            {
                var vm = ViewModel?.RouteVM;
                if (vm is null) return;

                vm.IsPayTypeSelectionVisible = value;
            }
        }
        #endregion

        public BusyVM busy
        {
            // Returns null before the page has a view model, so the busy indicator has nothing to
            // bind to.
            get => ViewModel?.Busy;
            set
            {
                // Only ViewModel is checked here, because Busy lives on the page view model, not
                // on RouteVM.
                var vm = ViewModel;
                if (vm is null) return;

                vm.Busy = value;
            }
        }
    }
}
