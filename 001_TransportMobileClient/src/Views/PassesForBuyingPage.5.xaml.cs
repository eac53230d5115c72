using Server.Client;
using Server.Client.Requests;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TransportMobileClient.ViewModels;
using TransportMobileClient.DataStorage;
using TransportMobileClient.Tools;
using Prism.Navigation;
using TransportMobileClient.Localization;
using TransportMobileClient.Messages;
using TransportMobileClient.Messages.Responses;
using GeoPass;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassesForBuyingPage : BaseContentPage
    {
        /// <summary>
        /// Builds the row template for the list of passes for buying. Every binding path is a
        /// property name of PassForBuyingRow, taken with nameof so a rename breaks the build rather
        /// than the binding.
        /// </summary>
        private static DataTemplate CreatePassForBuyingRowTemplate()
        {
            // The factory runs once for each cell the list creates, so each row gets its own
            // labels and button.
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
                // The extended description is hidden unless the row says it is visible, so an
                // empty description takes no space.
                extendedDescriptionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(PassForBuyingRow.IsExtendedDescriptionVisible));

                var startDateLabel = new Label();
                startDateLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.StartDate));

                var endDateLabel = new Label();
                endDateLabel.SetBinding(Label.TextProperty, nameof(PassForBuyingRow.EndDate));

                var datesLayout = new StackLayout
                {
                    Children = { startDateLabel, endDateLabel }
                };
                // Both dates show or hide together, only for date-based passes.
                datesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(PassForBuyingRow.IsByDate));

                var buyButton = new Button();
                buyButton.SetBinding(Button.CommandProperty, nameof(PassForBuyingRow.BuyPassCmd));
                // The buy button appears only for directly paid passes; for the others it is
                // hidden.
                buyButton.SetBinding(VisualElement.IsVisibleProperty, nameof(PassForBuyingRow.IsDirectPayment));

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

                // Rows stack vertically in the order listed above.
                return new ViewCell { View = layout };
            });
        }
    }
}
