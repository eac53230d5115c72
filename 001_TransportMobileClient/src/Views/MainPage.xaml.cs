using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    public partial class MainPage : BaseContentPage
    {
        public MainPage()
        {
            // Builds the layout from the page's XAML markup; controls are unset before this call.
            InitializeComponent();
        }
    }
}
