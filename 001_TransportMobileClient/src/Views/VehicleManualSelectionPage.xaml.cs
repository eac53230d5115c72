/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML and moves focus to the code
 * entry when its edit area is tapped.
 */
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleManualSelectionPage : BaseContentPage
    {
        public VehicleManualSelectionPage()
        {
            // This creates the named entry code, which the tap handler below needs.
            InitializeComponent();
        }
        private void OnEditAreaTapped(object sender, System.EventArgs e)
        {
            // Когда нажимают просто в область Entry Edit, то нужно сфокусироваться
            if (!code.IsFocused)
            {
                code.Focus();
            }
        }
    }
}
