/*
 * Code-behind for a page that lists passes for sale. The constructor loads the XAML, then sets the
 * list's item template to LoadDataTemplate, which builds one card per row in code. Each card binds
 * to the row object's Name, Price, Routes, ExtendedDescription, StartDate, EndDate, IsByDate,
 * IsDirectPayment and BuyPassCmd. Several keys in Application.Current.Resources are read each time
 * a card is built, so those resources must already be loaded by then. Tapping the region area
 * moves focus to the region picker. A second, static factory builds a plainer ViewCell template
 * over the same property names.
 */
using System;
using Xamarin.Forms;
using TransportMobileClient.ViewModels;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassesForBuyingPage : BaseContentPage
    {
        public PassesForBuyingPage()
        {
            // This must run first, because it assigns the XAML-named fields such as passList;
            // using passList before this call would throw a NullReferenceException.
            InitializeComponent();
            // The rows are the pass cards built in code; their bindings match PassForBuyingRow.
            passList.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        /// <summary>
        /// Gives the picker focus when the area around it is tapped, so the whole area opens the
        /// region choice, not just the picker itself.
        /// </summary>
        private void OnRegionAreaTapped(object sender, EventArgs e)
        {
            regionPicker.Focus();
        }

        /// <summary>
        /// The DataTemplate calls this for each row it realizes, so every card gets its own views,
        /// and the bindings resolve against that row's BindingContext. It returns the outer Grid
        /// directly rather than wrapping it in a ViewCell.
        /// </summary>
        private object LoadDataTemplate()
        {
            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, new Binding("Name"));

            // Name and price share one label as spans of a FormattedString, so they wrap and
            // centre as a single line of text.
            var priceSpan = new Span();
            // The price format comes from application resources; a value that is not a string
            // gives null and the price shows unformatted.
            priceSpan.SetBinding(Span.TextProperty, new Binding("Price", stringFormat: Application.Current.Resources["AmountFormat"] as string));

            // The separator span uses non-breaking spaces, so a line break cannot fall between the
            // name, the word and the price.
            var titleLabel = new Label
            {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 13),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        nameSpan,
                        new Span { Text = "\u00A0за\u00A0" },
                        priceSpan
                    }
                }
            };

            var routesLabel = new Label
            {
                FontFamily = "Regular",
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 10)
            };
            // Each value of Routes is inserted into the label's prefix through {0}.
            routesLabel.SetBinding(Label.TextProperty, new Binding("Routes", stringFormat: "Маршруты {0}"));

            var descriptionLabel = new Label
            {
                FontFamily = "Regular",
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0, 10, 10)
            };
            // When IsExtendedDescriptionVisible is false, the label is hidden and its Auto row has
            // nothing visible to give it height.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExtendedDescriptionVisible"));
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("ExtendedDescription"));

            var startDateLabel = new Label
            {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 5, 10, 0)
            };
            // Both date labels use the DateOnlyFormat resource; if that value is not a string, the
            // cast yields null and the date shows unformatted.
            startDateLabel.SetBinding(Label.TextProperty, new Binding("StartDate", stringFormat: Application.Current.Resources["DateOnlyFormat"] as string));

            var endDateLabel = new Label
            {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                FontFamily = "Bold",
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 5)
            };
            endDateLabel.SetBinding(Label.TextProperty, new Binding("EndDate", stringFormat: Application.Current.Resources["DateOnlyFormat"] as string));

            // The Grid Add calls take (view, column, row). For example, the caption at 0,0 sits
            // left of startDateLabel at 1,0, and the second caption at 0,1 sits left of
            // endDateLabel at 1,1. The Auto caption column sizes to the longer caption, and the
            // Star column gives the right-aligned dates the remaining width.
            var datesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children =
                {
                    {
                        new Label
                        {
                            FontFamily = "Regular",
                            Text = "Действует с:",
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin = new Thickness(10, 5, 10, 0),
                            VerticalTextAlignment = TextAlignment.Center
                        },
                        0, 0
                    },
                    { startDateLabel, 1, 0 },
                    {
                        new Label
                        {
                            FontFamily = "Regular",
                            Text = "Действует по:",
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin = new Thickness(10, 5),
                            VerticalTextAlignment = TextAlignment.Center
                        },
                        0, 1
                    },
                    { endDateLabel, 1, 1 }
                }
            };
            // IsByDate hides or shows both date lines together, caption labels included.
            datesGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsByDate"));

            // ImageButton here is set through its own bindable properties (text, image, a
            // right-hand image and its size). The button's command comes from the row's
            // BuyPassCmd, so the purchase is handled by the row object.
            var buyButton = new ImageButton
            {
                Style = Application.Current.Resources["GreenButtonNew"] as Style
            };
            buyButton.SetValue(ImageButton.TextProperty, "Купить проездной");
            buyButton.SetBinding(ImageButton.CommandProperty, new Binding("BuyPassCmd"));
            buyButton.SetValue(ImageButton.ImageProperty, new ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.WalletPay.svg"));
            buyButton.SetValue(ImageButton.ImageRightProperty, new ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.SbpWhite.svg"));
            buyButton.SetValue(ImageButton.ImageRightSizeProperty, 60);
            // The right-hand image is shown only through the binding to the row's IsDirectPayment.
            buyButton.SetBinding(ImageButton.IsImageRightVisibleProperty, new Binding("IsDirectPayment"));

            // The card's five Auto rows stack in this order: title, routes, description, dates and
            // button.
            var cardGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(12),
                BackgroundColor = (Color)Application.Current.Resources["MarineBackground"],
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            cardGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);

            // The SVG and the title both go into cell 0,0. Children added later draw on top, so
            // the title must be added after the image to stay visible. The HeightRequest of 70
            // sets that row's minimum height.
            cardGrid.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                Source = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TransportMobileClient.Resources.TicketBackground.svg") as ImageSource,
                Aspect = Aspect.Fill,
                HeightRequest = 70
            }, 0, 0);
            cardGrid.Children.Add(titleLabel, 0, 0);
            cardGrid.Children.Add(routesLabel, 0, 1);
            cardGrid.Children.Add(descriptionLabel, 0, 2);
            cardGrid.Children.Add(datesGrid, 0, 3);
            cardGrid.Children.Add(buyButton, 0, 4);

            // The outer grid surrounds each card with the BarBackground colour, using 20 units of
            // padding at the sides and 5 at the top and bottom, so neighbouring cards are
            // separated by a strip of that colour.
            return new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["BarBackground"],
                Padding = new Thickness(20, 5),
                Children =
                {
                    cardGrid
                }
            };
        }

        /// <summary>
        /// Binds by nameof(PassForBuyingRow.…), so renaming a row property breaks compilation
        /// instead of silently breaking a binding. Unlike LoadDataTemplate, it applies no string
        /// formats, fonts or resources, so Price and the dates appear with their default text
        /// conversion.
        /// </summary>
        private static DataTemplate CreatePassForBuyingRowTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.Name));

                var priceLabel = new Label();
                priceLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.Price));

                var routesLabel = new Label();
                routesLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.Routes));

                var extendedDescriptionLabel = new Label();
                extendedDescriptionLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.ExtendedDescription));
                extendedDescriptionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(PassForBuyingRow.IsExtendedDescriptionVisible));

                var startDateLabel = new Label();
                startDateLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.StartDate));

                var endDateLabel = new Label();
                endDateLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.EndDate));

                // Both date labels sit in one StackLayout, so the IsByDate binding hides them as a
                // single block.
                var datesLayout = new StackLayout
                {
                    Children = { startDateLabel, endDateLabel }
                };
                datesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(PassForBuyingRow.IsByDate));

                var buyButton = new Button();
                buyButton.SetBinding(Button.CommandProperty, nameof(PassForBuyingRow.BuyPassCmd));

                var layout = new StackLayout
                {
                    Children =
                    {
                        nameLabel,
                        priceLabel,
                        routesLabel,
                        extendedDescriptionLabel,
                        datesLayout,
                        buyButton
                    }
                };

                // This factory wraps its layout in a ViewCell, while LoadDataTemplate returns a
                // bare Grid.
                return new ViewCell { View = layout };
            });
        }
    }
}
