/*
 * Settings page whose XAML is compiled at build time and loaded when the page is constructed.
 */
using Prism.Navigation;
using TransportMobileClient.ViewModels;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseContentPage
    {
        public SettingsPage () : base()
        {
            // Builds the controls declared in the page's XAML; they don't exist before this call.
            this.InitializeComponent();
        }
    }
}
