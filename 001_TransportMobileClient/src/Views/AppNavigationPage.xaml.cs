/*
 * Navigation page for the app whose settings come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Mvvm;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppNavigationPage : NavigationPage
    {
        public AppNavigationPage()
        {
            // Applies the page's XAML markup; without this call those settings are never set.
            InitializeComponent();
        }
    }
}
