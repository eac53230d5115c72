/*
 * Builds the ticket page in code and binds its labels, visibility and button commands by name to
 * TicketSymbolDemoVM members.
 */
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketSymbolDemoPage : BaseContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TicketSymbolDemoPage"/> class.
        /// </summary>
        public TicketSymbolDemoPage()
        {
            // Builds the view tree in code (InitializeComponent below).
            InitializeComponent();
        }

        /// <summary>
        /// Styles are added first, because later FindResource calls such as for PriceStyle look in
        /// page resources before application ones.
        /// </summary>
        private void InitializeComponent()
        {
            Resources.Add(new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) }
                }
            });
            Resources.Add("PriceStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 27d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            });

            var layout = new Grid { Padding = new Thickness(10, 5, 10, 20) };
            layout.RowDefinitions.Add(new RowDefinition { Height = 30 });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = 30 });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layout.RowDefinitions.Add(new RowDefinition { Height = 15 });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var topSeparator = new Separator { Margin = new Thickness(5), VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(topSeparator, 0);
            layout.Children.Add(topSeparator);

            // Ticket: symbol in the background, details in front
            var ticketGrid = new Grid();
            Grid.SetRow(ticketGrid, 1);

            var symbolGrid = new Grid { Margin = new Thickness(10), Opacity = 0.5 };
            Grid.SetRow(symbolGrid, 0);
            symbolGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketSymbolDemoVM.IsDynamicCodeVisible));

            var regularSymbolLabel = new Label
            {
                Style = FindResource<Style>("FontAwesome"),
                FontSize = 200,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            regularSymbolLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TicketSymbolDemoVM.IsDynamicCodeBold), converter: FindResource<IValueConverter>("BoolNot")));
            regularSymbolLabel.SetBinding(Label.TextColorProperty, nameof(TicketSymbolDemoVM.DynamicCodeColor));
            regularSymbolLabel.SetBinding(Label.TextProperty, nameof(TicketSymbolDemoVM.DynamicCode));
            symbolGrid.Children.Add(regularSymbolLabel);

            var solidSymbolLabel = new Label
            {
                Style = FindResource<Style>("FontAwesomeSolid"),
                FontSize = 200,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            solidSymbolLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketSymbolDemoVM.IsDynamicCodeBold));
            solidSymbolLabel.SetBinding(Label.TextColorProperty, nameof(TicketSymbolDemoVM.DynamicCodeColor));
            solidSymbolLabel.SetBinding(Label.TextProperty, nameof(TicketSymbolDemoVM.DynamicCode));
            symbolGrid.Children.Add(solidSymbolLabel);

            ticketGrid.Children.Add(symbolGrid);

            var detailsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(detailsStack, 0);

            var orgLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            orgLabel.SetBinding(Label.TextProperty, nameof(TicketSymbolDemoVM.OrgName));
            detailsStack.Children.Add(orgLabel);

            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var processingTitleLabel = new Label
            {
                Text = "БИЛЕТ ОФОРМЛЯЕТСЯ",
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(processingTitleLabel, 0);
            processingTitleLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketSymbolDemoVM.IsTicketProcessing));
            headerGrid.Children.Add(processingTitleLabel);

            var orderNumberLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            Grid.SetRow(orderNumberLabel, 0);
            orderNumberLabel.SetBinding(Label.TextProperty, new Binding(nameof(TicketSymbolDemoVM.OrderNumber), stringFormat: "БИЛЕТ № {0}"));
            orderNumberLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TicketSymbolDemoVM.IsTicketProcessing), converter: FindResource<IValueConverter>("BoolNot")));
            headerGrid.Children.Add(orderNumberLabel);

            var serialSpan = new Span();
            serialSpan.SetBinding(Span.TextProperty, "SerialNumber");
            var dateSpan = new Span();
            dateSpan.SetBinding(Span.TextProperty, new Binding("DateStart", stringFormat: FindResource<string>("DateFormat")));
            var serialLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        serialSpan,
                        new Span { Text = " " },
                        dateSpan
                    }
                }
            };
            Grid.SetRow(serialLabel, 1);
            headerGrid.Children.Add(serialLabel);

            detailsStack.Children.Add(headerGrid);

            var routeLabel = new Label { Margin = new Thickness(0, 5) };
            routeLabel.SetBinding(Label.TextProperty, new Binding(nameof(TicketSymbolDemoVM.RouteName), stringFormat: "Маршрут: {0}"));
            detailsStack.Children.Add(routeLabel);

            var vehicleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 10)
            };
            vehicleStack.Children.Add(new Label { Text = "Номер ТС" });
            var vehicleLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            vehicleLabel.SetBinding(Label.TextProperty, nameof(TicketSymbolDemoVM.VehicleId));
            vehicleStack.Children.Add(vehicleLabel);
            detailsStack.Children.Add(vehicleStack);

            var priceStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            priceStack.Children.Add(new Label
            {
                Text = "СУММА:",
                Style = FindResource<Style>("PriceStyle")
            });
            var priceLabel = new Label
            {
                Style = FindResource<Style>("PriceStyle"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            priceLabel.SetBinding(Label.TextProperty, new Binding(nameof(TicketSymbolDemoVM.Price), stringFormat: FindResource<string>("AmountFormatRub")));
            priceStack.Children.Add(priceLabel);
            detailsStack.Children.Add(priceStack);

            ticketGrid.Children.Add(detailsStack);
            layout.Children.Add(ticketGrid);

            var bottomSeparator = new Separator { Margin = new Thickness(5), VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(bottomSeparator, 2);
            layout.Children.Add(bottomSeparator);

            // Request in progress
            var processingGrid = new Grid();
            Grid.SetRow(processingGrid, 3);
            processingGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketSymbolDemoVM.IsTicketProcessing));
            processingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            processingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            processingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            processingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var processingLabel = new Label
            {
                Text = "Отправка запроса на сервер...",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(processingLabel, 0);
            Grid.SetColumn(processingLabel, 0);
            processingGrid.Children.Add(processingLabel);

            var processingIndicator = new ActivityIndicator
            {
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(processingIndicator, 0);
            Grid.SetColumn(processingIndicator, 1);
            processingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TicketSymbolDemoVM.IsTicketProcessing));
            processingGrid.Children.Add(processingIndicator);

            layout.Children.Add(processingGrid);

            var doneIconLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = FindResource<Color>("Green"),
                Text = "\uF058",
                Style = FindResource<Style>("FontAwesome"),
                Opacity = 0
            };
            Grid.SetRow(doneIconLabel, 3);
            doneIconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TicketSymbolDemoVM.IsTicketProcessing), converter: FindResource<IValueConverter>("BoolNot")));
            layout.Children.Add(doneIconLabel);

            var thanksLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Спасибо! Ваш проезд оплачен!\n" },
                        new Span { Text = "\n" },
                        new Span { Text = "Покажите этот билет водителю или контролеру." }
                    }
                }
            };
            Grid.SetRow(thanksLabel, 3);
            thanksLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TicketSymbolDemoVM.IsTicketProcessing), converter: FindResource<IValueConverter>("BoolNot")));
            layout.Children.Add(thanksLabel);

            // Symbol controls
            var controlsGrid = new Grid();
            Grid.SetRow(controlsGrid, 5);
            controlsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            controlsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var codeNameStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var codeNameLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            codeNameLabel.SetBinding(Label.TextProperty, nameof(TicketSymbolDemoVM.DynamicCodeName));
            codeNameStack.Children.Add(codeNameLabel);
            var solidLabel = new Label
            {
                Text = "Solid",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(5, 0, 0, 0)
            };
            solidLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(TicketSymbolDemoVM.IsDynamicCodeBold));
            codeNameStack.Children.Add(solidLabel);
            controlsGrid.Children.Add(codeNameStack);

            var colorNameLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            Grid.SetRow(colorNameLabel, 0);
            Grid.SetColumn(colorNameLabel, 1);
            colorNameLabel.SetBinding(Label.TextProperty, nameof(TicketSymbolDemoVM.DynamicColorName));
            controlsGrid.Children.Add(colorNameLabel);

            var codeButton = new Button
            {
                Text = "Код",
                Style = FindResource<Style>("BlueButton")
            };
            Grid.SetRow(codeButton, 1);
            Grid.SetColumn(codeButton, 0);
            codeButton.SetBinding(Button.CommandProperty, nameof(TicketSymbolDemoVM.UpdateSymbolCodeCmd));
            controlsGrid.Children.Add(codeButton);

            var colorButton = new Button
            {
                Text = "Цвет",
                Style = FindResource<Style>("BlueButton")
            };
            Grid.SetRow(colorButton, 1);
            Grid.SetColumn(colorButton, 1);
            colorButton.SetBinding(Button.CommandProperty, nameof(TicketSymbolDemoVM.UpdateSymbolColorCmd));
            controlsGrid.Children.Add(colorButton);

            layout.Children.Add(controlsGrid);

            Content = new ScrollView { Content = layout };
        }

        private T FindResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return (T)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            // A key found in neither dictionary yields default(T), so a missing Style or converter
            // comes back as null.
            return default(T);
        }
    }
}
