/*
 * Builds the page that lists active passes as cards, with each list row built in code instead of
 * XAML. The constructor loads the XAML, then gives the list a DataTemplate whose factory,
 * LoadDataTemplate, makes a new view tree every time the list asks for a row. Each tree is an
 * outer grid holding a rounded card whose labels bind to properties of the row item. The IsByDate,
 * IsActivated and IsExtendedDescriptionVisible flags show or hide sections of the card. The card's
 * button takes its command from the ActivePassSelectionVM found among the row's ancestors and
 * passes the row item as the parameter.
 */
using System;
using FFImageLoading.Svg.Forms;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivePassSelectionPage : BaseContentPage
    {
        public ActivePassSelectionPage()
        {
            // This has to run first, because activePassList is set by the XAML loader and is null
            // until then, so setting its ItemTemplate earlier would throw.
            InitializeComponent();
            // The rows are the pass cards built in code; their bindings match ActivePassRow.
            activePassList.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        /// <summary>
        /// DataTemplate calls this factory for each row it creates, so every call builds new
        /// controls and no view is shared between rows. It receives no item: values arrive later
        /// through bindings against the row's BindingContext. Each Application.Current.Resources
        /// lookup uses the indexer, so a missing key throws when a row is built, and every cast
        /// requires the stored value to have that type.
        /// </summary>
        private static object LoadDataTemplate() {
            var root = new Grid {
                Padding = new Thickness(20, 5),
                BackgroundColor = (Color)Application.Current.Resources["BarBackground"]
            };

            // Normal and Selected both set the same BarBackground colour the outer grid already
            // uses, so selecting a row leaves its background unchanged.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = Application.Current.Resources["BarBackground"]
            });
            commonStates.States.Add(normalState);
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = Application.Current.Resources["BarBackground"]
            });
            commonStates.States.Add(selectedState);
            // The group is attached to root, the template's top element; the inner card keeps its
            // own MarineBackground in every state.
            VisualStateManager.GetVisualStateGroups(root).Add(commonStates);

            // Ten Auto rows, indices 0 to 9, and two columns: column 0 sized to its content and
            // column 1 taking the rest. Rows used: 0 title, 1 separator, 2 date, 3 region, 4
            // routes, 5 trips, 6 description, 7 and 8 validity dates, 9 button.
            var card = new Grid {
                RowSpacing = 0,
                Padding = new Thickness(12),
                BackgroundColor = (Color)Application.Current.Resources["MarineBackground"],
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            card.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);

            // Added first, so it is drawn beneath the later children. Add(view, left, right, top,
            // bottom) treats right and bottom as exclusive, so 0, 2, 0, 3 covers both columns and
            // rows 0 to 2, behind the title, separator and date.
            card.Children.Add(new SvgCachedImage {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.TicketBackground.svg"),
                Aspect = Aspect.Fill,
                HeightRequest = 90
            }, 0, 2, 0, 3);

            var title = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold", HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 5)
            };
            // The title is one label made of three spans: the bound Name, a fixed joining word,
            // then Price formatted with the AmountFormat resource. Each span carries its own
            // binding and resolves it against the row item the label inherits.
            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, new Binding("Name"));
            var priceSpan = new Span();
            priceSpan.SetBinding(Span.TextProperty,
                new Binding("Price", stringFormat: (string)Application.Current.Resources["AmountFormat"]));
            title.FormattedText = new FormattedString {
                Spans = {
                    nameSpan,
                    new Span {
                        Text = " за "
                    },
                    priceSpan
                }
            };
            card.Children.Add(title, 0, 2, 0, 1);

            card.Children.Add(new Separator {
                BackgroundColor = (Color)Application.Current.Resources["Accent"],
                HeightRequest = 1, Margin = new Thickness(20, 0)
            }, 0, 2, 1, 2);

            var dateLabel = new Label {
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 5)
            };
            // StringFormat values are used as composite format strings, the same way the routes
            // label's literal is, so each format resource needs a {0} placeholder.
            dateLabel.SetBinding(Label.TextProperty,
                new Binding("Date", stringFormat: (string)Application.Current.Resources["DateFormat"]));
            card.Children.Add(dateLabel, 0, 2, 2, 3);

            var regionLabel = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(10, 5)
            };
            regionLabel.SetBinding(Label.TextProperty, new Binding("RegionName"));
            card.Children.Add(regionLabel, 0, 2, 3, 4);

            var routesLabel = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(10, 0)
            };
            // The Routes value replaces {0}; for a value of 12, the label shows the fixed prefix
            // followed by a space and 12.
            routesLabel.SetBinding(Label.TextProperty, new Binding("Routes", stringFormat: "Маршруты {0}"));
            card.Children.Add(routesLabel, 0, 2, 4, 5);

            var tripsCaption = new Label {
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start, Text = "Осталось\nпоездок:",
                Margin = new Thickness(10, 5), VerticalTextAlignment = TextAlignment.Center
            };
            // The caption and count in row 5 bind IsVisible to IsByDate through the converter
            // stored under BoolNot. The by-date labels in rows 7 and 8 bind IsByDate with no
            // converter.
            tripsCaption.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsByDate", converter: (IValueConverter)Application.Current.Resources["BoolNot"]));
            // Add(view, column, row) places the caption in column 0, row 5, and the count goes
            // right-aligned in column 1 of the same row.
            card.Children.Add(tripsCaption, 0, 5);

            var tripsValue = new Label {
                FontSize = 34,
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.End, Margin = new Thickness(10, 5)
            };
            // The path must match the row item's property name exactly. A path that doesn't
            // resolve raises no exception and leaves the label empty.
            tripsValue.SetBinding(Label.TextProperty, new Binding("RemaingTravelCount"));
            tripsValue.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsByDate", converter: (IValueConverter)Application.Current.Resources["BoolNot"]));
            card.Children.Add(tripsValue, 1, 5);

            var descriptionLabel = new Label {
                FontFamily = "Regular",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 5)
            };
            // Visibility and text come from separate properties, so a non-empty
            // ExtendedDescription still stays hidden while IsExtendedDescriptionVisible is false.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExtendedDescriptionVisible"));
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("ExtendedDescription"));
            card.Children.Add(descriptionLabel, 0, 2, 6, 7);

            var byDateFromCaption = new Label {
                FontFamily = "Regular", Text = "Действует с:",
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 5, 10, 0), VerticalTextAlignment = TextAlignment.Center
            };
            // The by-date pair in rows 7 and 8 shows when IsByDate is true and formats
            // BeginDateTime and EndDateTime with DateOnlyFormat.
            byDateFromCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate"));
            card.Children.Add(byDateFromCaption, 0, 7);

            var byDateFromValue = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 5, 10, 0)
            };
            byDateFromValue.SetBinding(Label.TextProperty,
                new Binding("BeginDateTime", stringFormat: (string)Application.Current.Resources["DateOnlyFormat"]));
            byDateFromValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate"));
            card.Children.Add(byDateFromValue, 1, 7);

            var byDateToCaption = new Label {
                FontFamily = "Regular",
                Text = "Действует по:", HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 5), VerticalTextAlignment = TextAlignment.Center
            };
            byDateToCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate"));
            card.Children.Add(byDateToCaption, 0, 8);

            var byDateToValue = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold", HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 5)
            };
            byDateToValue.SetBinding(Label.TextProperty,
                new Binding("EndDateTime", stringFormat: (string)Application.Current.Resources["DateOnlyFormat"]));
            byDateToValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate"));
            card.Children.Add(byDateToValue, 1, 8);

            var activatedFromCaption = new Label {
                FontFamily = "Regular",
                Text = "Действует с:",
                HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(10, 5, 10, 0),
                VerticalTextAlignment = TextAlignment.Center
            };
            // These activation labels use the same cells as the by-date labels, rows 7 and 8. They
            // follow IsActivated instead and format with ActivePassRowDateFormat. Which set
            // appears depends on the two flags; when both are true, both sets draw in the same
            // cells, with the later-added activation labels on top.
            activatedFromCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActivated"));
            card.Children.Add(activatedFromCaption, 0, 7);

            var activatedFromValue = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold", HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 0, 10, 0)
            };
            activatedFromValue.SetBinding(Label.TextProperty,
                new Binding("BeginDateTime", stringFormat: (string)Application.Current.Resources["ActivePassRowDateFormat"]));
            activatedFromValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActivated"));
            card.Children.Add(activatedFromValue, 1, 7);

            var activatedToCaption = new Label {
                FontFamily = "Regular",
                Text = "Действует по:", HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 5, 10, 0),
                VerticalTextAlignment = TextAlignment.Center
            };
            activatedToCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActivated"));
            card.Children.Add(activatedToCaption, 0, 8);

            var activatedToValue = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold", HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 0, 10, 5)
            };
            activatedToValue.SetBinding(Label.TextProperty,
                new Binding("EndDateTime", stringFormat: (string)Application.Current.Resources["ActivePassRowDateFormat"]));
            activatedToValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActivated"));
            card.Children.Add(activatedToValue, 1, 8);

            var usePassButton = new ImageButton {
                Style = (Style)Application.Current.Resources["GreenButtonNew"]
            };
            usePassButton.SetValue(ImageButton.TextProperty, "Использовать\nпроездной");
            // The markup extension is built in code and its ProvideValue is called directly to get
            // a RelativeBindingSource. The command binding then searches up the tree for an
            // ancestor whose BindingContext is an ActivePassSelectionVM, so UsePassCmd comes from
            // the page's view model and not from the row item.
            var viewModelSource = ((IMarkupExtension<RelativeBindingSource>)new RelativeSourceExtension {
                AncestorType = typeof(ActivePassSelectionVM)
            }).ProvideValue(null);
            usePassButton.SetBinding(ImageButton.CommandProperty, new Binding("UsePassCmd", source: viewModelSource));
            // Path "." binds the whole row item, so the command receives the pass whose button was
            // tapped.
            usePassButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            usePassButton.SetValue(ImageButton.ImageProperty,
                new ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.PassPay.svg"));
            // Row 9 across both columns places the button at the bottom of the card.
            card.Children.Add(usePassButton, 0, 2, 9, 10);

            // The card is the root's only child, so the root's padding of 20 on the left and right
            // and 5 on the top and bottom forms the gap around each card.
            root.Children.Add(card);
            // It is returned as object because DataTemplate's factory has the type Func<object>.
            return root;
        }
    }
}
