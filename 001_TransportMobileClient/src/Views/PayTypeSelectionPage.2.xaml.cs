using FFImageLoading.Svg.Forms;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayTypeSelectionPage : BaseContentPage
    {
        /// <summary>
        /// Info banner and pay-type list share row 2; IsInfoVisible through BoolNot ensures only
        /// one of them shows at a time.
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
                ItemTemplate = new DataTemplate(LoadPayTypeItemTemplate)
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
        /// Page resources win over application resources; a key missing from both makes the indexer
        /// throw.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
