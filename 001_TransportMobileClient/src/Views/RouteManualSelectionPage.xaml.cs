/*
 * Code-behind for a XAML page, compiled at build time, that adds no logic to BaseContentPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteManualSelectionPage : BaseContentPage {
        public RouteManualSelectionPage() {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
