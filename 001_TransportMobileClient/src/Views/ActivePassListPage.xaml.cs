/*
 * Builds a page, entirely in C#, that lists active passes for an ActivePassListVM binding context.
 * It shows an info frame, a list of pass cards and a buy button. The constructor calls
 * InitializeComponent, which lays out the page and gives the list a DataTemplate that calls
 * LoadActivePassTemplate for each row. That method builds a nine-row, two-column card, using small
 * helpers for captions, date values and grid placement. Colours, most format strings and the
 * converter are looked up by key through FindStaticResource, which checks page resources before
 * application resources and throws if neither has the key.
 */
using System;
using System.Collections.Generic;

using DryIoc;

using Prism.DryIoc;
using Prism.Ioc;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivePassListPage : BaseContentPage
    {
        public ActivePassListPage()
        {
            // Builds the page layout in code (InitializeComponent below).
            InitializeComponent();
        }

        /// <summary>
        /// The label and its frame both bind IsVisible to IsInfoVisible, so the frame's border and
        /// padding disappear together with the text. Paths use nameof, so renaming a view-model
        /// property breaks the build rather than silently leaving a binding empty.
        /// </summary>
        private void InitializeComponent()
        {
            var infoLabel = new Label();
            infoLabel.SetBinding(Label.TextProperty, nameof(ActivePassListVM.Info));
            infoLabel.SetBinding(Label.IsVisibleProperty, nameof(ActivePassListVM.IsInfoVisible));

            var infoFrame = new Frame
            {
                Content = infoLabel
            };
            infoFrame.SetBinding(Frame.IsVisibleProperty, nameof(ActivePassListVM.IsInfoVisible));

            var passList = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                // A ListView row is a cell, so the pass card is wrapped in one.
                ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)LoadActivePassTemplate() })
            };
            passList.SetBinding(ListView.ItemsSourceProperty, nameof(ActivePassListVM.ActivePasses));
            passList.SetBinding(ListView.SelectedItemProperty, nameof(ActivePassListVM.SelectedActivePass));

            var buyButton = new Button { Text = "Купить проездной" };
            buyButton.SetBinding(Button.CommandProperty, nameof(ActivePassListVM.ShowPassesForBuyingCmd));

            Content = new StackLayout
            {
                Children =
                {
                    infoFrame,
                    passList,
                    buyButton
                }
            };
        }

        /// <summary>
        /// Each call builds a fresh tree of controls, so no two rows share views. Every binding
        /// here uses a relative path that resolves against the row's item, which the ViewCell gets
        /// as its binding context. The method returns object, and the caller casts the result to
        /// View.
        /// </summary>
        private object LoadActivePassTemplate()
        {
            // Read once and reused by every medium-sized label on the card.
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            var rowGrid = new Grid
            {
                Padding = new Thickness(20, 5),
                BackgroundColor = (Color)FindStaticResource("BarBackground")
            };
            // Normal and Selected both set BarBackground, so a selected row keeps the same
            // background instead of taking a highlight colour.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(CreateBackgroundState("Normal", "BarBackground"));
            commonStates.States.Add(CreateBackgroundState("Selected", "BarBackground"));
            VisualStateManager.GetVisualStateGroups(rowGrid).Add(commonStates);

            var card = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(12),
                BackgroundColor = (Color)FindStaticResource("MarineBackground")
            };
            card.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            // All nine rows size to their content. The rows hold, in order: title, separator,
            // date, region, routes, remaining trips, description, begin date and end date.
            for (int i = 0; i < 9; i++)
                card.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var background = new Image
            {
                Source = new ImageResourceMarkupExtension
                {
                    Source = "TransportMobileClient.Resources.TicketBackground2.png"
                }.ProvideValue(null),
                WidthRequest = 30,
                Aspect = Aspect.Fill
            };
            // Spans columns 0–1 and rows 0–2. It is added first, so the title, separator and date,
            // added later, draw on top of it.
            AddToGrid(card, background, 0, 0, 2, 3);

            var title = new FormattedString();
            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, "Name");
            title.Spans.Add(nameSpan);
            title.Spans.Add(new Span { Text = " за " });
            var priceSpan = new Span();
            // The price text comes from the AmountFormat resource. A missing key throws when a row
            // is built, not when the page is constructed.
            priceSpan.SetBinding(Span.TextProperty, new Binding("Price", stringFormat: (string)FindStaticResource("AmountFormat")));
            title.Spans.Add(priceSpan);
            var titleLabel = new Label
            {
                FontSize = mediumSize,
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5),
                FormattedText = title
            };
            AddToGrid(card, titleLabel, 0, 0, 2);

            var separator = new Separator
            {
                BackgroundColor = (Color)FindStaticResource("Accent"),
                HeightRequest = 1,
                Margin = new Thickness(20, 0)
            };
            AddToGrid(card, separator, 1, 0, 2);

            var dateLabel = new Label
            {
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5)
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: (string)FindStaticResource("DateFormat")));
            AddToGrid(card, dateLabel, 2, 0, 2);

            var regionLabel = new Label
            {
                FontSize = mediumSize,
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 5)
            };
            regionLabel.SetBinding(Label.TextProperty, "RegionName");
            AddToGrid(card, regionLabel, 3, 0, 2);

            var routesLabel = new Label
            {
                FontSize = mediumSize,
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0)
            };
            // This format is a literal string, unlike the others, which are resource keys.
            routesLabel.SetBinding(Label.TextProperty, new Binding("Routes", stringFormat: "Маршруты {0}"));
            AddToGrid(card, routesLabel, 4, 0, 2);

            var remainingCaption = new Label
            {
                FontFamily = "Regular",
                Text = "Осталось\nпоездок:",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5)
            };
            // BoolNot inverts IsByDate, so the caption and the count in row 5 only show for passes
            // that are not date-bound.
            remainingCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate", converter: (IValueConverter)FindStaticResource("BoolNot")));
            AddToGrid(card, remainingCaption, 5, 0);

            var remainingLabel = new Label
            {
                FontSize = 34,
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 5)
            };
            remainingLabel.SetBinding(Label.TextProperty, "RemaingTravelCount");
            remainingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate", converter: (IValueConverter)FindStaticResource("BoolNot")));
            AddToGrid(card, remainingLabel, 5, 1);

            var descriptionLabel = new Label
            {
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5)
            };
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsExtendedDescriptionVisible");
            descriptionLabel.SetBinding(Label.TextProperty, "ExtendedDescription");
            AddToGrid(card, descriptionLabel, 6, 0, 2);

            // Rows 7 and 8 carry two caption and value sets in the same cells. The IsByDate set
            // uses DateOnlyFormat, and the IsActivated set follows with ActivePassRowDateFormat.
            // Because they share cells, both sets draw overlapped when both flags are true. When
            // both flags are false, neither set shows.
            AddToGrid(card, CreateCaption("Действует с:", new Thickness(10, 5, 10, 0), "IsByDate"), 7, 0);
            AddToGrid(card, CreateDateValue("BeginDateTime", "DateOnlyFormat", new Thickness(10, 5, 10, 0), "IsByDate", mediumSize), 7, 1);
            AddToGrid(card, CreateCaption("Действует по:", new Thickness(10, 5), "IsByDate"), 8, 0);
            AddToGrid(card, CreateDateValue("EndDateTime", "DateOnlyFormat", new Thickness(10, 5), "IsByDate", mediumSize), 8, 1);

            AddToGrid(card, CreateCaption("Действует с:", new Thickness(10, 5, 10, 0), "IsActivated"), 7, 0);
            // Its margins differ from the IsByDate set: zero top and bottom here, with the bottom
            // 5 moved onto the end value.
            AddToGrid(card, CreateDateValue("BeginDateTime", "ActivePassRowDateFormat", new Thickness(10, 0, 10, 0), "IsActivated", mediumSize), 7, 1);
            AddToGrid(card, CreateCaption("Действует по:", new Thickness(10, 5, 10, 0), "IsActivated"), 8, 0);
            AddToGrid(card, CreateDateValue("EndDateTime", "ActivePassRowDateFormat", new Thickness(10, 0, 10, 5), "IsActivated", mediumSize), 8, 1);

            rowGrid.Children.Add(card);
            return rowGrid;
        }

        /// <summary>
        /// The colour is resolved once, when the state is created, so later changes to the resource
        /// do not reach existing rows.
        /// </summary>
        private VisualState CreateBackgroundState(string name, string colorKey)
        {
            var state = new VisualState { Name = name };
            state.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindStaticResource(colorKey)
            });
            return state;
        }

        /// <summary>
        /// Static because it needs no resource lookup. visibilityPath must name a boolean property
        /// on the row item.
        /// </summary>
        private static Label CreateCaption(string text, Thickness margin, string visibilityPath)
        {
            var label = new Label
            {
                FontFamily = "Regular",
                Text = text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = margin
            };
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return label;
        }

        /// <summary>
        /// An instance method only because FindStaticResource reads the page's Resources.
        /// </summary>
        private Label CreateDateValue(string path, string formatKey, Thickness margin, string visibilityPath, double fontSize)
        {
            var label = new Label
            {
                FontSize = fontSize,
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.End,
                Margin = margin
            };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: (string)FindStaticResource(formatKey)));
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return label;
        }

        /// <summary>
        /// Spans default to 1. For example, AddToGrid(card, background, 0, 0, 2, 3) places the view
        /// at row 0, column 0, covering two columns and three rows.
        /// </summary>
        private static void AddToGrid(Grid grid, View view, int row, int column, int columnSpan = 1, int rowSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
            Grid.SetRowSpan(view, rowSpan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Page resources win over application resources for the same key. Application.Current may
        /// be null, which the null-conditional check handles. Lookups run while the template lambda
        /// executes, so a missing key throws KeyNotFoundException when the first list row is
        /// created.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
