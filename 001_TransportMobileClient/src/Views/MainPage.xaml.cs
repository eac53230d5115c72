/*
 * Builds the page's route section in code and binds every part of it to paths under RouteVM on the
 * page's binding context. It also exposes payment and pass properties that read through to
 * ViewModel.RouteVM on each access. Those properties fall back to false or null while the binding
 * context is not a MainVM or RouteVM is null. The built views read nothing when created; their
 * values arrive once a binding context with RouteVM is set.
 */
using System.Timers;
using System.Windows.Input;
using TransportMobileClient.ViewModels;
using TransportMobileClient.ViewModels.Main;
using TransportMobileClient.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BaseContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            // InitializeComponent must come first because routeView is a XAML-named element it
            // creates; before that call the field is null and setting Content would throw.
            routeView.Content = CreateRouteView();
        }

        /// <summary>
        /// The page's view model, which Prism sets as the binding context.
        /// </summary>
        private MainVM ViewModel => BindingContext as MainVM;

        /// <summary>
        /// Creates the views and binding paths first, then assembles the tree. The bindings are
        /// relative paths, so they resolve against whatever binding context the page later receives
        /// and re-resolve if it changes; until then each view keeps its default.
        /// </summary>
        private View CreateRouteView()
        {
            var inStopLabel = new Label();
            inStopLabel.SetBinding(Label.TextProperty, "RouteVM.InStopName");

            var zoneInfoView = new StackLayout();
            // zoneInfoView, zoneTariffView and zoneTariffInDescriptionView all follow
            // IsZoneInfoVisible. Because zoneTariffView is nested in zoneInfoView, the out-stop
            // label is shown only when that single flag is true.
            zoneInfoView.SetBinding(IsVisibleProperty, "RouteVM.IsZoneInfoVisible");

            var zoneTariffView = new StackLayout();
            zoneTariffView.SetBinding(IsVisibleProperty, "RouteVM.IsZoneInfoVisible");

            var outStopLabel = new Label();
            outStopLabel.SetBinding(Label.TextProperty, "RouteVM.OutStopName");

            var zoneTariffInDescriptionView = new StackLayout();
            zoneTariffInDescriptionView.SetBinding(IsVisibleProperty, "RouteVM.IsZoneInfoVisible");

            var payView = new StackLayout();
            payView.SetBinding(IsVisibleProperty, "RouteVM.IsPayVisible");

            var amountLabel = new Label();
            amountLabel.SetBinding(Label.TextProperty, "RouteVM.Amount");

            var payWithPassView = new StackLayout();
            payWithPassView.SetBinding(IsVisibleProperty, "RouteVM.IsPayWithPassVisible");

            var passByDateView = new StackLayout();
            // The container and the label inside it both follow PassIsByDate, so the label is
            // hidden when the flag is false whichever visibility is checked.
            passByDateView.SetBinding(IsVisibleProperty, "RouteVM.PassIsByDate");

            var passByDateLabel = new Label();
            passByDateLabel.SetBinding(IsVisibleProperty, "RouteVM.PassIsByDate");

            var passLeftTripsLabel = new Label();
            passLeftTripsLabel.SetBinding(Label.TextProperty, "RouteVM.PassLeftTrips");

            var extendedDescriptionView = new StackLayout();
            extendedDescriptionView.SetBinding(IsVisibleProperty, "RouteVM.IsExtendedDescriptionVisible");

            var extendedDescriptionLabel = new Label();
            extendedDescriptionLabel.SetBinding(Label.TextProperty, "RouteVM.ExtendedDescription");

            var passActivatedView = new StackLayout();
            passActivatedView.SetBinding(IsVisibleProperty, "RouteVM.PassIsActivated");

            var passActivatedLabel = new Label();
            passActivatedLabel.SetBinding(IsVisibleProperty, "RouteVM.PassIsActivated");

            var passEndTimeLabel = new Label();
            passEndTimeLabel.SetBinding(Label.TextProperty, "RouteVM.PassEndTime");

            var passEndDateView = new StackLayout();
            // The passEndDate stack and the label inside it follow PassIsByDate, like the
            // passByDate pair above, while passActivatedView follows PassIsActivated.
            passEndDateView.SetBinding(IsVisibleProperty, "RouteVM.PassIsByDate");

            var passEndDateLabel = new Label();
            passEndDateLabel.SetBinding(IsVisibleProperty, "RouteVM.PassIsByDate");

            var passEndDateTimeLabel = new Label();
            passEndDateTimeLabel.SetBinding(Label.TextProperty, "RouteVM.PassEndTime");

            var passSelectionView = new StackLayout();
            passSelectionView.SetBinding(IsVisibleProperty, "RouteVM.IsPassSelectionVisible");

            var passTypeToSelectCountLabel = new Label();
            passTypeToSelectCountLabel.SetBinding(Label.TextProperty, "RouteVM.PassTypeToSelectCount");

            var payButton = new Button();
            // Shares IsPayVisible with payView, so the amount label and the pay button appear and
            // disappear together.
            payButton.SetBinding(IsVisibleProperty, "RouteVM.IsPayVisible");
            payButton.SetBinding(Button.TextProperty, "RouteVM.PayText");
            // The command comes from RouteVM.PayCmd, the same command the PayCmd property below
            // returns.
            payButton.SetBinding(Button.CommandProperty, "RouteVM.PayCmd");

            // Order of Add calls sets the vertical order inside each StackLayout, so reordering
            // these lines reorders what the user sees.
            zoneTariffView.Children.Add(outStopLabel);
            zoneInfoView.Children.Add(zoneTariffView);
            zoneInfoView.Children.Add(zoneTariffInDescriptionView);

            payView.Children.Add(amountLabel);

            passByDateView.Children.Add(passByDateLabel);
            passByDateView.Children.Add(passLeftTripsLabel);
            payWithPassView.Children.Add(passByDateView);

            extendedDescriptionView.Children.Add(extendedDescriptionLabel);

            passActivatedView.Children.Add(passActivatedLabel);
            passActivatedView.Children.Add(passEndTimeLabel);

            passEndDateView.Children.Add(passEndDateLabel);
            passEndDateView.Children.Add(passEndDateTimeLabel);

            passSelectionView.Children.Add(passTypeToSelectCountLabel);

            // The root stack stacks its sections top to bottom from the boarding stop name down to
            // the pay button; hidden sections take no space.
            return new StackLayout
            {
                Children =
                {
                    inStopLabel,
                    zoneInfoView,
                    payView,
                    payWithPassView,
                    extendedDescriptionView,
                    passActivatedView,
                    passEndDateView,
                    passSelectionView,
                    payButton
                }
            };
        }

        #region Платежи

        /// <summary>
        /// Отображается ли у водителя кнопка "Оплатить пассажиру по СБП"
        /// </summary>
        public bool IsPayBySbpVisible
        {
            // The null-conditional chain plus ?? false makes the button report hidden while
            // ViewModel or RouteVM is missing, for example before Prism assigns the binding
            // context.
            get => ViewModel?.RouteVM?.IsPayBySbpVisible ?? false;
        }
        /// <summary>
        /// Заголовок кнопки оплаты проездным
        /// </summary>
        public string PayWithPassText
        {
            // Unlike the bool properties, this returns null rather than a default text when
            // ViewModel or RouteVM is missing.
            get => ViewModel?.RouteVM?.PayWithPassText;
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
            // Evaluated on every read against the current binding context rather than stored, so
            // it reflects RouteVM's value at the moment of the read.
            get => ViewModel?.RouteVM?.IsPayWithPassVisible ?? false;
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
            // Same fallback as the other flags: false whenever ViewModel or RouteVM is null.
            get => ViewModel?.RouteVM?.IsPassSelectionVisible ?? false;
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
            // Same fallback as the other flags: false whenever ViewModel or RouteVM is null.
            get => ViewModel?.RouteVM?.IsPayTypeSelectionVisible ?? false;
        }
        #endregion

        public BusyVM busy
        {
            // Returns null when the binding context is not a MainVM, since the as-cast in
            // ViewModel yields null.
            get => ViewModel?.Busy;
        }
    }
}
