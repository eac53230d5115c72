/*
 * Code-behind for a compiled-XAML page; its only logic builds the XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubRouteManualSelectionPage : BaseContentPage
    {
        public SubRouteManualSelectionPage()
        {
            // Loads the compiled XAML; the page's named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
