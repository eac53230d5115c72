/*
 * Builds the deposit page's whole view tree in code and binds each control to view-model
 * properties by path name. The root grid stacks a WebView, a form and a Busy overlay in one cell;
 * the WebView and the form both take their visibility from CanNavigate, the form through the
 * BoolNot resource. The form's amount entry, payment choices, deposit button and
 * auto-replenishment checkbox all read and drive the view model through bindings and commands.
 * OnAppearing and OnNavigating cast BindingContext to DepositVM, so a DepositVM must be set before
 * the page appears or the WebView navigates.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using TransportMobileClient.ViewModels;
using System.Threading.Tasks;
using TransportMobileClient.Controls;
using TransportMobileClient.Converters;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepositPage : BaseContentPage
    {
        /// <summary>
        /// Assigned only in InitializeComponent; OnAppearing and ApplyBindings use it afterwards,
        /// so the constructor must run first.
        /// </summary>
        private WebView webView;
        /// <summary>
        /// Kept as a field so both tap handlers can test and move its focus.
        /// </summary>
        private EntryWithoutUnderline code;
        private CheckBox cbIsAutoReplenishmentEnabled;
        /// <summary>
        /// Starts as null, so the first Navigating event with a non-null URL always reaches the
        /// view model. A null URL equals the initial value and takes the repeat path instead.
        /// </summary>
        private string _lastUrl;

        /// <summary>
        /// The tree and all bindings are built in the constructor. Binding values arrive later,
        /// once BindingContext is assigned.
        /// </summary>
        public DepositPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the view tree and sets the three control fields. The root grid has no row or
        /// column definitions, so every child shares one cell and later children are drawn above
        /// earlier ones.
        /// </summary>
        private void InitializeComponent () {
            var root = new Grid ();

            // Added first, so the form and the Busy overlay lie on top of it. Its binding to Url
            // is replaced later in OnAppearing and ApplyBindings.
            webView = new WebView ();
            webView.SetBinding (WebView.SourceProperty, "Url");
            webView.SetBinding (IsVisibleProperty, "CanNavigate");
            webView.Navigating += OnNavigating;
            root.Children.Add (webView);

            // Application resource keys such as this one must exist before the page is built,
            // because each lookup here uses the dictionary indexer.
            var accent = (Color)Application.Current.Resources["Accent"];

            // The form layer. It shares the root cell with the WebView, and its visibility comes
            // from CanNavigate through the BoolNot resource, while the WebView's comes straight
            // from CanNavigate.
            var content = new Grid {
                Padding = new Thickness (5, 10),
                RowSpacing = 20,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            content.SetBinding (IsVisibleProperty, new Binding ("CanNavigate", converter: (IValueConverter)Application.Current.Resources["BoolNot"]));

            // The two colour converters share the True colour and differ only in False. Every
            // binding below passes these objects directly, and the resource entries keep them
            // available by key to descendants.
            var validInputToColor = new BoolToColorConverter {
                True = accent,
                False = (Color)Application.Current.Resources["Gray"]
            };
            var validInputToColor2 = new BoolToColorConverter {
                True = accent,
                False = (Color)Application.Current.Resources["White"]
            };
            var zeroToVisibility = new ZeroToVisibilityConverter ();
            var zeroToInvisibility = new ZeroToInvisibilityConverter ();
            var zeroToOpacity = new ZeroToOpacityConverter ();
            content.Resources.Add ("ValidInputToColor", validInputToColor);
            content.Resources.Add ("ValidInputToColor2", validInputToColor2);
            content.Resources.Add ("ZeroToVisibility", zeroToVisibility);
            content.Resources.Add ("ZeroToInvisibility", zeroToInvisibility);
            content.Resources.Add ("ZeroToOpacity", zeroToOpacity);

            // Rows hold, in order: the title, the amount area, the payment choice, the deposit
            // button at a fixed 56 units, and the auto-replenishment area.
            content.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add (new RowDefinition { Height = new GridLength (56) });
            content.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

            // Заголовок
            var title = new Label {
                Text = "Пополнение баланса",
                FontFamily = "Bold",
                Margin = new Thickness (18, 0, 0, 0)
            };
            title.FontSize = Device.GetNamedSize (NamedSize.Medium, title);
            Grid.SetRow (title, 0);
            content.Children.Add (title);

            // Ввод суммы
            var amountArea = new Grid ();
            Grid.SetRow (amountArea, 1);
            // Only rows 0 and 2 receive children. Row 1 is empty and, being Auto height, takes no
            // space.
            amountArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            amountArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            amountArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

            // Outer and middle frames each pad by 1, so their bound backgrounds form two nested
            // one-unit rings around the white inner frame, coloured by IsAmountValid through the
            // two converters.
            var outerFrame = new Frame {
                CornerRadius = 7,
                HasShadow = false,
                Padding = new Thickness (1)
            };
            Grid.SetRow (outerFrame, 0);
            outerFrame.SetBinding (BackgroundColorProperty, new Binding ("IsAmountValid", converter: validInputToColor2));
            // Only IsVisible changes are handled. Every other property change on the frame returns
            // early in the handler.
            outerFrame.PropertyChanged += OnCodeFramePropertyChanged;

            var middleFrame = new Frame {
                CornerRadius = 7,
                HasShadow = false,
                Padding = new Thickness (1)
            };
            middleFrame.SetBinding (BackgroundColorProperty, new Binding ("IsAmountValid", converter: validInputToColor));

            var innerFrame = new Frame {
                BackgroundColor = Color.White,
                CornerRadius = 7,
                HasShadow = false,
                Padding = new Thickness (5)
            };

            // On iOS the row is fixed at 40 units. Elsewhere, -1 leaves the height unrequested, so
            // the entry sizes itself.
            var amountGrid = new Grid {
                HeightRequest = (DeviceInfo.Platform == DevicePlatform.iOS) ? 40 : -1
            };
            // A tap anywhere in the amount row, not just on the entry's text, moves focus to the
            // entry.
            var codeAreaTap = new TapGestureRecognizer ();
            codeAreaTap.Tapped += OnCodeAreaTapped;
            amountGrid.GestureRecognizers.Add (codeAreaTap);

            var amountStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            // MaxLength 4 caps input at four characters, for example 9999.
            code = new EntryWithoutUnderline {
                FontFamily = "Bold",
                Keyboard = Keyboard.Numeric,
                MaxLength = 4,
                Placeholder = "Введите сумму (₽)",
                Margin = new Thickness (10, 0, 0, 0)
            };
            code.SetBinding (Entry.TextProperty, "Amount");
            code.FontSize = Device.GetNamedSize (NamedSize.Medium, code);
            amountStack.Children.Add (code);
            amountGrid.Children.Add (amountStack);

            var validImage = new Image {
                Source = "valid.png",
                WidthRequest = 23,
                HeightRequest = 21,
                Margin = new Thickness (5),
                HorizontalOptions = LayoutOptions.End
            };
            // The check image sits at the row's end and shows while IsAmountValid is true.
            validImage.SetBinding (IsVisibleProperty, "IsAmountValid");
            amountGrid.Children.Add (validImage);

            innerFrame.Content = amountGrid;
            middleFrame.Content = innerFrame;
            outerFrame.Content = middleFrame;
            amountArea.Children.Add (outerFrame);

            var sumLabel = new Label {
                Margin = new Thickness (5, 0, 0, 0),
                FontFamily = "Regular"
            };
            Grid.SetRow (sumLabel, 2);
            // The text is CommissionSum formatted into the label's pattern: a sum of 105 puts
            // "105" in place of {0}. Opacity is driven separately, by CommissionPercent through
            // the zero-opacity converter.
            sumLabel.SetBinding (Label.TextProperty, new Binding ("CommissionSum", stringFormat: "Сумма к оплате {0} ₽"));
            sumLabel.FontSize = Device.GetNamedSize (NamedSize.Small, sumLabel);
            sumLabel.SetBinding (OpacityProperty, new Binding ("CommissionPercent", converter: zeroToOpacity));
            amountArea.Children.Add (sumLabel);

            content.Children.Add (amountArea);

            // Способ оплаты
            var paymentArea = new Grid ();
            Grid.SetRow (paymentArea, 2);
            paymentArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            paymentArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            paymentArea.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
            paymentArea.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

            // The radio button has empty content because its caption is the grid beside it. Its
            // checked state follows IsSbpPayment.
            var sbpRadio = new RadioButton { Content = "" };
            Grid.SetRow (sbpRadio, 0);
            Grid.SetColumn (sbpRadio, 0);
            sbpRadio.SetBinding (RadioButton.IsCheckedProperty, "IsSbpPayment");
            paymentArea.Children.Add (sbpRadio);

            var sbpGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow (sbpGrid, 0);
            Grid.SetColumn (sbpGrid, 1);
            // Tapping the caption grid runs SetSbpPaymentCmd rather than checking the radio button
            // directly.
            var sbpTap = new TapGestureRecognizer ();
            sbpTap.SetBinding (TapGestureRecognizer.CommandProperty, "SetSbpPaymentCmd");
            sbpGrid.GestureRecognizers.Add (sbpTap);
            sbpGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            sbpGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            sbpGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
            sbpGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

            sbpGrid.Children.Add (new Label {
                Text = "Через систему быстрых платежей (СБП)",
                FontFamily = "Regular"
            });

            var sbpCommission = new Label {
                Text = "Комиссия не взимается",
                FontFamily = "Regular",
                TextColor = accent
            };
            Grid.SetRow (sbpCommission, 1);
            Grid.SetColumn (sbpCommission, 0);
            sbpCommission.FontSize = Device.GetNamedSize (NamedSize.Micro, sbpCommission);
            sbpGrid.Children.Add (sbpCommission);

            var sbpIcon = new SvgCachedImage {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                Margin = new Thickness (0)
            };
            Grid.SetRow (sbpIcon, 0);
            Grid.SetColumn (sbpIcon, 1);
            Grid.SetRowSpan (sbpIcon, 2);
            // The SVG source is an embedded-resource URI turned into a source by FFImageLoading's
            // converter. The deposit button's icon goes through the Xamarin.Forms converter
            // instead.
            sbpIcon.SetValue (CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://TransportMobileClient.Resources.IconPaySbp.svg"));
            sbpGrid.Children.Add (sbpIcon);

            paymentArea.Children.Add (sbpGrid);

            var cardRadio = new RadioButton { Content = "" };
            Grid.SetRow (cardRadio, 1);
            Grid.SetColumn (cardRadio, 0);
            cardRadio.SetBinding (RadioButton.IsCheckedProperty, "IsCardPayment");
            paymentArea.Children.Add (cardRadio);

            var cardGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow (cardGrid, 1);
            Grid.SetColumn (cardGrid, 1);
            var cardTap = new TapGestureRecognizer ();
            // Same pattern as the SBP row: the caption tap runs SetCardPaymentCmd, and the radio
            // state follows IsCardPayment.
            cardTap.SetBinding (TapGestureRecognizer.CommandProperty, "SetCardPaymentCmd");
            cardGrid.GestureRecognizers.Add (cardTap);
            cardGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            cardGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
            cardGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

            cardGrid.Children.Add (new Label {
                Text = "Банковской картой",
                FontFamily = "Regular"
            });

            var cardNoCommission = new Label {
                Text = "Комиссия не взимается",
                FontFamily = "Regular",
                TextColor = accent
            };
            Grid.SetRow (cardNoCommission, 1);
            Grid.SetColumn (cardNoCommission, 0);
            cardNoCommission.FontSize = Device.GetNamedSize (NamedSize.Micro, cardNoCommission);
            // This label and the next share row 1, column 0. BankCommissionPercent, passed through
            // the two zero converters, decides which one shows.
            cardNoCommission.SetBinding (IsVisibleProperty, new Binding ("BankCommissionPercent", converter: zeroToVisibility));
            cardGrid.Children.Add (cardNoCommission);

            var cardCommission = new Label {
                TextColor = accent,
                FontFamily = "Regular"
            };
            Grid.SetRow (cardCommission, 1);
            Grid.SetColumn (cardCommission, 0);
            // BankCommissionPercent 2 would read "2" inside the percentage pattern.
            cardCommission.SetBinding (Label.TextProperty, new Binding ("BankCommissionPercent", stringFormat: "Комиссия {0}%"));
            cardCommission.FontSize = Device.GetNamedSize (NamedSize.Micro, cardCommission);
            cardCommission.SetBinding (IsVisibleProperty, new Binding ("BankCommissionPercent", converter: zeroToInvisibility));
            cardGrid.Children.Add (cardCommission);

            var cardIcon = new SvgCachedImage {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 13,
                WidthRequest = 115,
                Margin = new Thickness (0)
            };
            Grid.SetRow (cardIcon, 0);
            Grid.SetColumn (cardIcon, 1);
            Grid.SetRowSpan (cardIcon, 2);
            cardIcon.SetValue (CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://TransportMobileClient.Resources.IconPayCard.svg"));
            cardGrid.Children.Add (cardIcon);

            paymentArea.Children.Add (cardGrid);

            content.Children.Add (paymentArea);

            // Кнопка пополнения
            var depositButton = new ImageButton ();
            Grid.SetRow (depositButton, 3);
            depositButton.Style = (Style)Application.Current.Resources["GreenButtonNew"];
            depositButton.SetValue (ImageButton.TextProperty, "Пополнить");
            // DepositCmd runs on press. The button is enabled only while IsAmountValid is true.
            depositButton.SetBinding (ImageButton.CommandProperty, "DepositCmd");
            depositButton.SetValue (ImageButton.ImageProperty, new Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://TransportMobileClient.Resources.Checkmark.svg"));
            depositButton.SetBinding (IsEnabledProperty, "IsAmountValid");
            content.Children.Add (depositButton);

            // Автопополнение
            var autoReplenishmentArea = new Grid ();
            Grid.SetRow (autoReplenishmentArea, 4);
            // The whole auto-replenishment block, including the safety note, shows only while
            // IsCardPayment is true.
            autoReplenishmentArea.SetBinding (IsVisibleProperty, "IsCardPayment");
            autoReplenishmentArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            autoReplenishmentArea.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            autoReplenishmentArea.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
            autoReplenishmentArea.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

            cbIsAutoReplenishmentEnabled = new CheckBox ();
            Grid.SetRow (cbIsAutoReplenishmentEnabled, 0);
            Grid.SetColumn (cbIsAutoReplenishmentEnabled, 0);
            cbIsAutoReplenishmentEnabled.SetBinding (CheckBox.IsCheckedProperty, "IsAutoReplenishmentEnabled");
            autoReplenishmentArea.Children.Add (cbIsAutoReplenishmentEnabled);

            var autoReplenishmentText = new Label {
                Text = "Автоматическое пополнение счета на 200 рублей, если его баланс будет менее 100 рублей."
            };
            Grid.SetRow (autoReplenishmentText, 0);
            Grid.SetColumn (autoReplenishmentText, 1);
            var autoReplenishmentTap = new TapGestureRecognizer ();
            // Tapping the description toggles the checkbox, so the label works as part of the
            // checkbox's hit area.
            autoReplenishmentTap.Tapped += OnAutoReplanishmentTextTapped;
            autoReplenishmentText.GestureRecognizers.Add (autoReplenishmentTap);
            autoReplenishmentArea.Children.Add (autoReplenishmentText);

            var safetyText = new Label {
                FontAttributes = FontAttributes.Bold,
                Text = "Это безопасно. Данные карты не хранятся в приложении Ваш Билет."
            };
            Grid.SetRow (safetyText, 1);
            Grid.SetColumn (safetyText, 1);
            autoReplenishmentArea.Children.Add (safetyText);

            content.Children.Add (autoReplenishmentArea);

            root.Children.Add (content);

            // Added last, so it covers both the WebView and the form. Its BindingContext is the
            // view model's Busy object, not the view model itself.
            var busy = new Busy ();
            busy.SetBinding (BindingContextProperty, "Busy");
            root.Children.Add (busy);

            // These names are registered so FindByName can locate the controls. An existing name
            // scope is reused if the page already has one.
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope (this) ?? new Xamarin.Forms.Internals.NameScope ();
            Xamarin.Forms.Internals.NameScope.SetNameScope (this, nameScope);
            nameScope.RegisterName ("webView", webView);
            // StyleId gets the registered name only when none is set yet, so a StyleId set earlier
            // is kept.
            if (webView.StyleId == null)
                webView.StyleId = "webView";
            nameScope.RegisterName ("code", code);
            if (code.StyleId == null)
                code.StyleId = "code";
            nameScope.RegisterName ("cbIsAutoReplenishmentEnabled", cbIsAutoReplenishmentEnabled);
            if (cbIsAutoReplenishmentEnabled.StyleId == null)
                cbIsAutoReplenishmentEnabled.StyleId = "cbIsAutoReplenishmentEnabled";

            // The root grid becomes the body of a PageTemplate, and that template is the page's
            // content.
            Content = new PageTemplate { Body = root };
        }

        /// <summary>
        /// Casts BindingContext to DepositVM. A different type throws an invalid-cast exception,
        /// and a null context fails when Url is read.
        /// </summary>
        protected override async void OnAppearing () {
            base.OnAppearing ();

            // The source is set directly from the current view model address each time the page
            // appears, so a returning user starts the bank page again from the view model's Url.
            webView.Source = new UrlWebViewSource { Url = ((DepositVM)BindingContext).Url };
            // Setting the source by hand drops its binding to Url, which the deposit command sets later
            // for a card payment, so the bindings are applied again.
            ApplyBindings();

            // Uses the same iOS-only 40-unit request as the amount row. Elsewhere, -1 leaves the
            // height unrequested.
            webView.HeightRequest = (DeviceInfo.Platform == DevicePlatform.iOS) ? 40 : -1;
        }

        /// <summary>
        /// Every Navigating event asks the view model whether to cancel. Only a URL that differs
        /// from the previous one is also passed to OnUrlNavigating.
        /// </summary>
        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // A repeat Navigating event for the same URL is cancelled as the first was, and the
            // view model is not notified a second time.
            if (_lastUrl == e.Url)
            {
                e.Cancel = ((DepositVM)BindingContext).ShouldCancelNavigationToUrl(e.Url);
                return;
            }

            // The URL is recorded before the view model is called, so a Navigating event raised
            // again for this URL during the call counts as a repeat.
            _lastUrl = e.Url;

            // The cancel decision is taken before the view model is notified of the new URL.
            e.Cancel = ((DepositVM)BindingContext).ShouldCancelNavigationToUrl(e.Url);
            ((DepositVM)BindingContext).OnUrlNavigating(e.Url);
        }

        private void OnCodeAreaTapped(object sender, System.EventArgs e)
        {
            // Focus is requested only when the entry lacks it, which avoids repeated focus
            // requests on every tap.
            if (!this.code.IsFocused)
            {
                this.code.Focus();
            }
        }

        private void OnCodeFramePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is attached to the outer amount frame, so IsVisible here means that
            // frame's visibility.
            if (e.PropertyName != nameof(Frame.IsVisible))
            {
                return;
            }
            
            // Focus moves to the entry when the frame becomes visible and the entry is not already
            // focused. Becoming hidden does nothing.
            if (sender is Frame codeFrame && codeFrame.IsVisible && !this.code.IsFocused)
            {
                this.code.Focus();
            }
        }

        private void OnAutoReplanishmentTextTapped(object sender, System.EventArgs e)
        {
            // Only the checkbox's state changes here. Any change to IsAutoReplenishmentEnabled has
            // to travel through the checkbox's binding.
            this.cbIsAutoReplenishmentEnabled.IsChecked = !this.cbIsAutoReplenishmentEnabled.IsChecked;
        }

        /// <summary>
        /// The new modifier hides the inherited ApplyBindings member of the same name. This method
        /// re-creates the WebView Source and checkbox IsChecked bindings by their view-model
        /// property names.
        /// </summary>
        private new void ApplyBindings()
        {
            webView.SetBinding(WebView.SourceProperty, nameof(DepositVM.Url));
            cbIsAutoReplenishmentEnabled.SetBinding(CheckBox.IsCheckedProperty, nameof(DepositVM.IsAutoReplenishmentEnabled));
        }
    }
}
