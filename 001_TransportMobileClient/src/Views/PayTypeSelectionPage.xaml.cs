/*
 * A fare payment choice page, built entirely in code. The page shows a title, then one row that
 * holds both an information panel and a list of pay options. Both bind their visibility to
 * IsInfoVisible, the list through the BoolNot converter. The view model supplies the data; each
 * list item is drawn by LoadPayTypeRowTemplate as either a pass card or a pay card. The buttons on
 * those cards reach back to the page's PayTypeSelectionVM through an ancestor binding. Colours,
 * converters and formats come from resource lookups that try the page dictionary first and the
 * application dictionary second.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayTypeSelectionPage : BaseContentPage
    {
        /// <summary>
        /// The layout is built in code (InitializeComponent below); selection logic lives in PayTypeSelectionVM.
        /// </summary>
        public PayTypeSelectionPage()
        {
            // No BindingContext is set here. Every binding below is a path on whatever context is
            // assigned later, so nothing shows data until the context is assigned.
            InitializeComponent();
        }

        /// <summary>
        /// Row 0 holds the title and row 2 holds both the info panel and the list. Row 1 gets no
        /// child, so as an Auto row it takes no height.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid { RowSpacing = 0d };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var titleLabel = new Label
            {
                Text = "Выбор вида оплаты",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontFamily = "Bold",
                Margin = new Thickness(23d, 15d, 23d, 12d)
            };
            Grid.SetRow(titleLabel, 0);
            rootGrid.Children.Add(titleLabel);

            var infoContainer = new Grid { RowSpacing = 0d };
            Grid.SetRow(infoContainer, 2);
            infoContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(PayTypeSelectionVM.IsInfoVisible));
            infoContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var infoGrid = new Grid
            {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                Margin = new Thickness(23d, 0d, 23d, 0d),
                BackgroundColor = (Color)GetStaticResource("BarBackground"),
                Padding = new Thickness(7d, 10d)
            };
            infoGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var infoImage = new SvgCachedImage
            {
                WidthRequest = 32d,
                HeightRequest = 32d,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter()
                    .ConvertFromInvariantString("resource://TransportMobileClient.Resources.Information.svg"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(infoImage, 0);
            Grid.SetColumn(infoImage, 0);
            infoGrid.Children.Add(infoImage);

            var infoLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(7d, 0d, 0d, 0d),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(infoLabel, 0);
            Grid.SetColumn(infoLabel, 1);
            infoLabel.SetBinding(Label.TextProperty, nameof(PayTypeSelectionVM.Info));
            infoGrid.Children.Add(infoLabel);

            infoContainer.Children.Add(infoGrid);
            rootGrid.Children.Add(infoContainer);

            var payTypesView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0d),
                BackgroundColor = (Color)GetStaticResource("BarBackground"),
                ItemTemplate = new DataTemplate(LoadPayTypeRowTemplate)
            };
            Grid.SetRow(payTypesView, 2);
            payTypesView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(PayTypeSelectionVM.IsInfoVisible), converter: (IValueConverter)GetStaticResource("BoolNot")));
            payTypesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(PayTypeSelectionVM.PayTypes));
            rootGrid.Children.Add(payTypesView);

            var pageTemplate = new PageTemplate { Body = rootGrid };
            Content = pageTemplate;
        }

        /// <summary>
        /// Resolves a key when the layout is built, not as a dynamic resource, so a later change to
        /// the dictionary does not reach controls already built. A key on the page hides the same
        /// key at application level.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // The null check lets the page run with no local dictionary; the lookup then falls
            // through to the application.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // This uses the indexer rather than TryGetValue, so a key found in neither dictionary
            // is not turned into a quiet null here.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds a plain StackLayout bound to the same three view model properties as the main
        /// layout. It has no ItemTemplate, so a ListView built this way renders each item with the
        /// platform's default text cell.
        /// </summary>
        private View BuildPayTypeLayout()
        {
            var infoFrame = new Frame();
            infoFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(PayTypeSelectionVM.IsInfoVisible));

            var infoLabel = new Label();
            infoLabel.SetBinding(Label.TextProperty, nameof(PayTypeSelectionVM.Info));
            infoFrame.Content = infoLabel;

            var infoSeparator = new BoxView { HeightRequest = 1 };
            infoSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(PayTypeSelectionVM.IsInfoVisible));

            var payTypesList = new ListView();
            // ListView derives from ItemsView<Cell>, which is why its ItemsSource property is
            // taken from that generic base.
            payTypesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(PayTypeSelectionVM.PayTypes));

            return new StackLayout
            {
                Children =
                {
                    infoFrame,
                    infoSeparator,
                    payTypesList
                }
            };
        }

        /// <summary>
        /// This is the factory behind the CollectionView's DataTemplate, so it runs once for each
        /// row the list creates. Its bindings are relative to one item, which exposes IsPass,
        /// IsPay, Pass and Pay. The passGrid and payGrid both go into the single cell of rowGrid
        /// and overlap there. What the row shows depends on the item's IsPass and IsPay flags.
        /// </summary>
        internal View LoadPayTypeRowTemplate() {
            var rowGrid = new Grid();
            // The two-value Thickness sets 20 on the left and right and 5 on the top and bottom.
            rowGrid.Padding = new Thickness(20, 5);
            rowGrid.BackgroundColor = FindResource<Color>("BarBackground");

            // Normal and Selected both set the same BarBackground colour, so a row keeps its
            // colour whatever its selection state.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource<object>("BarBackground") });
            commonStates.States.Add(normalState);
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource<object>("BarBackground") });
            commonStates.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(rowGrid).Add(commonStates);

            var passGrid = new Grid();
            // The pass card uses ten Auto rows with zero spacing. A row whose children are all
            // hidden then adds no gap, which is how the by-date and activated sections disappear
            // cleanly.
            passGrid.RowSpacing = 0;
            passGrid.Padding = new Thickness(12);
            passGrid.BackgroundColor = FindResource<Color>("MarineBackground");
            passGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            passGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPass");
            // Creates rows 0 through 9; each is used by a child below, and the button sits in the
            // last one, row 9.
            for (int i = 0; i < 10; i++)
                passGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            passGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            passGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var passBackground = new SvgCachedImage();
            Grid.SetRow(passBackground, 0);
            // Spans rows 0–2 and both columns, so the ticket image sits behind the title, the
            // separator and the date. HeightRequest 90 gives that band its height, and Aspect.Fill
            // stretches the image to the cell without keeping its ratio.
            Grid.SetRowSpan(passBackground, 3);
            Grid.SetColumn(passBackground, 0);
            Grid.SetColumnSpan(passBackground, 2);
            // FFImageLoading's own converter is used here because it reads resource:// names as
            // embedded resources.
            passBackground.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.TicketBackground.svg"));
            passBackground.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.Fill);
            passBackground.HeightRequest = 90;
            passGrid.Children.Add(passBackground);

            var titleLabel = new Label();
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            Grid.SetColumnSpan(titleLabel, 2);
            titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            titleLabel.FontFamily = "Bold";
            titleLabel.HorizontalTextAlignment = TextAlignment.Center;
            titleLabel.Margin = new Thickness(10, 5);
            // The title is assembled from three spans: the bound name, a fixed joining word, and
            // the price. The spans update independently when Pass changes.
            var titleText = new FormattedString();
            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, "Pass.Name");
            titleText.Spans.Add(nameSpan);
            titleText.Spans.Add(new Span { Text = " за " });
            var priceSpan = new Span();
            // The format string is read once per template build from the AmountFormat resource and
            // applied to Pass.Price.
            priceSpan.SetBinding(Span.TextProperty, new Binding("Pass.Price", stringFormat: FindResource<string>("AmountFormat")));
            titleText.Spans.Add(priceSpan);
            titleLabel.FormattedText = titleText;
            passGrid.Children.Add(titleLabel);

            var separator = new Separator();
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 2);
            separator.BackgroundColor = FindResource<Color>("Accent");
            separator.HeightRequest = 1;
            separator.Margin = new Thickness(20, 0);
            passGrid.Children.Add(separator);

            var dateLabel = new Label();
            Grid.SetRow(dateLabel, 2);
            Grid.SetColumn(dateLabel, 0);
            Grid.SetColumnSpan(dateLabel, 2);
            dateLabel.FontFamily = "Regular";
            dateLabel.SetBinding(Label.TextProperty, new Binding("Pass.Date", stringFormat: FindResource<string>("DateFormat")));
            dateLabel.HorizontalTextAlignment = TextAlignment.Center;
            dateLabel.Margin = new Thickness(10, 5);
            passGrid.Children.Add(dateLabel);

            // Region and routes use the Start alignment, not the Center used by the title and date
            // above them.
            var regionLabel = new Label();
            Grid.SetRow(regionLabel, 3);
            Grid.SetColumn(regionLabel, 0);
            regionLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Grid.SetColumnSpan(regionLabel, 2);
            regionLabel.FontFamily = "Regular";
            regionLabel.SetBinding(Label.TextProperty, "Pass.RegionName");
            regionLabel.HorizontalTextAlignment = TextAlignment.Start;
            regionLabel.Margin = new Thickness(10, 5);
            passGrid.Children.Add(regionLabel);

            var routesLabel = new Label();
            Grid.SetRow(routesLabel, 4);
            Grid.SetColumn(routesLabel, 0);
            routesLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Grid.SetColumnSpan(routesLabel, 2);
            routesLabel.FontFamily = "Regular";
            // The {0} placeholder takes the bound value. For example, a Routes value of "5, 12" is
            // displayed as the fixed prefix followed by "5, 12".
            routesLabel.SetBinding(Label.TextProperty, new Binding("Pass.Routes", stringFormat: "Маршруты {0}"));
            routesLabel.HorizontalTextAlignment = TextAlignment.Start;
            routesLabel.Margin = new Thickness(10, 0);
            passGrid.Children.Add(routesLabel);

            var remainingCaption = new Label();
            Grid.SetRow(remainingCaption, 5);
            Grid.SetColumn(remainingCaption, 0);
            remainingCaption.FontFamily = "Regular";
            remainingCaption.Text = "Осталось\nпоездок:";
            remainingCaption.HorizontalTextAlignment = TextAlignment.Start;
            remainingCaption.Margin = new Thickness(10, 5);
            remainingCaption.VerticalTextAlignment = TextAlignment.Center;
            // The caption and the count next to it are both hidden through BoolNot on
            // Pass.IsByDate. The ride count therefore appears only for passes where that flag is
            // false.
            remainingCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("Pass.IsByDate", converter: FindResource<IValueConverter>("BoolNot")));
            passGrid.Children.Add(remainingCaption);

            var remainingLabel = new Label();
            Grid.SetRow(remainingLabel, 5);
            Grid.SetColumn(remainingLabel, 1);
            remainingLabel.FontSize = 34;
            remainingLabel.FontFamily = "Bold";
            // The binding path spelling has to match the property on the pass object exactly, or
            // the label stays empty.
            remainingLabel.SetBinding(Label.TextProperty, "Pass.RemaingTravelCount");
            remainingLabel.HorizontalTextAlignment = TextAlignment.End;
            remainingLabel.Margin = new Thickness(10, 5);
            remainingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Pass.IsByDate", converter: FindResource<IValueConverter>("BoolNot")));
            passGrid.Children.Add(remainingLabel);

            var descriptionLabel = new Label();
            Grid.SetRow(descriptionLabel, 6);
            Grid.SetColumn(descriptionLabel, 0);
            Grid.SetColumnSpan(descriptionLabel, 2);
            descriptionLabel.FontFamily = "Regular";
            // The extended description's visibility depends only on its own flag, separately from
            // the by-date and activated sections.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsExtendedDescriptionVisible");
            descriptionLabel.SetBinding(Label.TextProperty, "Pass.ExtendedDescription");
            descriptionLabel.HorizontalTextAlignment = TextAlignment.Start;
            descriptionLabel.VerticalTextAlignment = TextAlignment.Center;
            descriptionLabel.Margin = new Thickness(10, 5);
            passGrid.Children.Add(descriptionLabel);

            // Rows 7 and 8 are shared by two caption and value pairs. One pair is driven by
            // Pass.IsByDate with DateOnlyFormat, the other by Pass.IsActivated with
            // ActivePassRowDateFormat. Which dates appear, and in which format, depends on those
            // two flags.
            var byDateBeginCaption = new Label();
            Grid.SetRow(byDateBeginCaption, 7);
            Grid.SetColumn(byDateBeginCaption, 0);
            byDateBeginCaption.FontFamily = "Regular";
            byDateBeginCaption.Text = "Действует с:";
            byDateBeginCaption.HorizontalTextAlignment = TextAlignment.Start;
            // Four values give left, top, right and bottom: 10, 5, 10, 0. The 0 bottom margin
            // keeps the begin row tight against the end row beneath it.
            byDateBeginCaption.Margin = new Thickness(10, 5, 10, 0);
            byDateBeginCaption.VerticalTextAlignment = TextAlignment.Center;
            byDateBeginCaption.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsByDate");
            passGrid.Children.Add(byDateBeginCaption);

            var byDateBeginLabel = new Label();
            Grid.SetRow(byDateBeginLabel, 7);
            Grid.SetColumn(byDateBeginLabel, 1);
            byDateBeginLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            byDateBeginLabel.FontFamily = "Bold";
            byDateBeginLabel.SetBinding(Label.TextProperty, new Binding("Pass.BeginDateTime", stringFormat: FindResource<string>("DateOnlyFormat")));
            byDateBeginLabel.HorizontalTextAlignment = TextAlignment.End;
            byDateBeginLabel.Margin = new Thickness(10, 5, 10, 0);
            byDateBeginLabel.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsByDate");
            passGrid.Children.Add(byDateBeginLabel);

            var byDateEndCaption = new Label();
            Grid.SetRow(byDateEndCaption, 8);
            Grid.SetColumn(byDateEndCaption, 0);
            byDateEndCaption.FontFamily = "Regular";
            byDateEndCaption.Text = "Действует по:";
            byDateEndCaption.HorizontalTextAlignment = TextAlignment.Start;
            byDateEndCaption.Margin = new Thickness(10, 5);
            byDateEndCaption.VerticalTextAlignment = TextAlignment.Center;
            byDateEndCaption.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsByDate");
            passGrid.Children.Add(byDateEndCaption);

            var byDateEndLabel = new Label();
            Grid.SetRow(byDateEndLabel, 8);
            Grid.SetColumn(byDateEndLabel, 1);
            byDateEndLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            byDateEndLabel.FontFamily = "Bold";
            byDateEndLabel.SetBinding(Label.TextProperty, new Binding("Pass.EndDateTime", stringFormat: FindResource<string>("DateOnlyFormat")));
            byDateEndLabel.HorizontalTextAlignment = TextAlignment.End;
            byDateEndLabel.Margin = new Thickness(10, 5);
            byDateEndLabel.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsByDate");
            passGrid.Children.Add(byDateEndLabel);

            var activatedBeginCaption = new Label();
            Grid.SetRow(activatedBeginCaption, 7);
            Grid.SetColumn(activatedBeginCaption, 0);
            activatedBeginCaption.FontFamily = "Regular";
            activatedBeginCaption.Text = "Действует с:";
            activatedBeginCaption.HorizontalTextAlignment = TextAlignment.Start;
            activatedBeginCaption.Margin = new Thickness(10, 5, 10, 0);
            activatedBeginCaption.VerticalTextAlignment = TextAlignment.Center;
            activatedBeginCaption.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsActivated");
            passGrid.Children.Add(activatedBeginCaption);

            var activatedBeginLabel = new Label();
            Grid.SetRow(activatedBeginLabel, 7);
            Grid.SetColumn(activatedBeginLabel, 1);
            activatedBeginLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            activatedBeginLabel.FontFamily = "Bold";
            // These show the same BeginDateTime and EndDateTime values as the by-date labels, but
            // in a different format.
            activatedBeginLabel.SetBinding(Label.TextProperty, new Binding("Pass.BeginDateTime", stringFormat: FindResource<string>("ActivePassRowDateFormat")));
            activatedBeginLabel.HorizontalTextAlignment = TextAlignment.End;
            activatedBeginLabel.Margin = new Thickness(10, 0, 10, 0);
            activatedBeginLabel.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsActivated");
            passGrid.Children.Add(activatedBeginLabel);

            var activatedEndCaption = new Label();
            Grid.SetRow(activatedEndCaption, 8);
            Grid.SetColumn(activatedEndCaption, 0);
            activatedEndCaption.FontFamily = "Regular";
            activatedEndCaption.Text = "Действует по:";
            activatedEndCaption.HorizontalTextAlignment = TextAlignment.Start;
            activatedEndCaption.Margin = new Thickness(10, 5, 10, 0);
            activatedEndCaption.VerticalTextAlignment = TextAlignment.Center;
            activatedEndCaption.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsActivated");
            passGrid.Children.Add(activatedEndCaption);

            var activatedEndLabel = new Label();
            Grid.SetRow(activatedEndLabel, 8);
            Grid.SetColumn(activatedEndLabel, 1);
            activatedEndLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            activatedEndLabel.FontFamily = "Bold";
            activatedEndLabel.SetBinding(Label.TextProperty, new Binding("Pass.EndDateTime", stringFormat: FindResource<string>("ActivePassRowDateFormat")));
            activatedEndLabel.HorizontalTextAlignment = TextAlignment.End;
            // Here the 5 sits at the bottom instead of the top, which closes the activated block
            // with space before the button.
            activatedEndLabel.Margin = new Thickness(10, 0, 10, 5);
            activatedEndLabel.SetBinding(VisualElement.IsVisibleProperty, "Pass.IsActivated");
            passGrid.Children.Add(activatedEndLabel);

            var usePassButton = new ImageButton();
            Grid.SetRow(usePassButton, 9);
            Grid.SetColumn(usePassButton, 0);
            Grid.SetColumnSpan(usePassButton, 2);
            usePassButton.Style = FindResource<Style>("GreenButtonNew");
            usePassButton.SetValue(ImageButton.TextProperty, "Использовать\nпроездной");
            // Inside a template the BindingContext is the row item, so the command is found on the
            // nearest ancestor whose BindingContext is a PayTypeSelectionVM. The Pass object is
            // passed as the parameter, which tells the command which pass was chosen.
            usePassButton.SetBinding(ImageButton.CommandProperty, new Binding("UsePassCmd", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PayTypeSelectionVM))));
            usePassButton.SetBinding(ImageButton.CommandParameterProperty, "Pass");
            usePassButton.SetValue(ImageButton.ImageProperty, new ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.PassPay.svg"));
            passGrid.Children.Add(usePassButton);
            rowGrid.Children.Add(passGrid);

            // The pay card is a two-by-two grid with two equal Star columns. The price caption is
            // right-aligned in the left half and the price left-aligned in the right half, so the
            // two texts meet at the centre.
            var payGrid = new Grid();
            payGrid.RowSpacing = 0;
            payGrid.Padding = new Thickness(12);
            payGrid.BackgroundColor = FindResource<Color>("MarineBackground");
            payGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            payGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPay");
            payGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            payGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            payGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            payGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var payBackground = new SvgCachedImage();
            Grid.SetRow(payBackground, 0);
            Grid.SetColumn(payBackground, 0);
            Grid.SetColumnSpan(payBackground, 2);
            payBackground.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.TicketBackground.svg"));
            payBackground.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.Fill);
            // The pay card's background covers only row 0 and is 45 high, half the pass card's 90.
            payBackground.HeightRequest = 45;
            payGrid.Children.Add(payBackground);

            var ticketPriceCaption = new Label();
            Grid.SetRow(ticketPriceCaption, 0);
            Grid.SetColumn(ticketPriceCaption, 0);
            ticketPriceCaption.HorizontalTextAlignment = TextAlignment.End;
            ticketPriceCaption.VerticalOptions = LayoutOptions.Center;
            ticketPriceCaption.Text = "Стоимость билета:";
            ticketPriceCaption.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            ticketPriceCaption.Margin = new Thickness(10, 0, 0, 0);
            payGrid.Children.Add(ticketPriceCaption);

            var ticketPriceLabel = new Label();
            Grid.SetRow(ticketPriceLabel, 0);
            Grid.SetColumn(ticketPriceLabel, 1);
            ticketPriceLabel.HorizontalTextAlignment = TextAlignment.Start;
            ticketPriceLabel.VerticalOptions = LayoutOptions.Center;
            ticketPriceLabel.SetBinding(Label.TextProperty, new Binding("Pay.Price", stringFormat: FindResource<string>("AmountFormat")));
            ticketPriceLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            ticketPriceLabel.FontFamily = "Bold";
            ticketPriceLabel.Margin = new Thickness(0, 0, 10, 0);
            payGrid.Children.Add(ticketPriceLabel);

            var payButton = new ImageButton();
            Grid.SetRow(payButton, 1);
            Grid.SetColumn(payButton, 0);
            Grid.SetColumnSpan(payButton, 2);
            payButton.Style = FindResource<Style>("GreenButtonNew");
            payButton.Margin = new Thickness(0, 10, 0, 0);
            payButton.SetValue(ImageButton.TextProperty, "Оплатить проезд");
            // This reaches PayCmd through the same ancestor lookup as the pass button. No
            // CommandParameter is bound, so the row's Pay object is not handed to it from here.
            payButton.SetBinding(ImageButton.CommandProperty, new Binding("PayCmd", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PayTypeSelectionVM))));
            payButton.SetValue(ImageButton.ImageProperty, new ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.WalletPay.svg"));
            // The right-hand image is shown according to Pay.IsPayBySbpVisible, with its size set
            // to 60.
            payButton.SetBinding(ImageButton.IsImageRightVisibleProperty, "Pay.IsPayBySbpVisible");
            payButton.SetValue(ImageButton.ImageRightSizeProperty, 60);
            payButton.SetValue(ImageButton.ImageRightProperty, new ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.SbpWhite.svg"));
            payGrid.Children.Add(payButton);
            rowGrid.Children.Add(payGrid);

            return rowGrid;
        }

        /// <summary>
        /// Uses the same page-then-application lookup as GetStaticResource but casts the result to
        /// T. A stored value of another type throws InvalidCastException. A null result cast to a
        /// value type such as Color throws NullReferenceException.
        /// </summary>
        private T FindResource<T>(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
