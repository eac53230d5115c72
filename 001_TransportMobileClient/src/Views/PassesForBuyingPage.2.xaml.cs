using Xamarin.Forms;

namespace TransportMobileClient.Views
{
    public partial class PassesForBuyingPage : BaseContentPage
    {
        public PassesForBuyingPage()
        {
            // Builds the XAML layout, so regionPicker exists only after this call.
            InitializeComponent();
        }
    }
}
