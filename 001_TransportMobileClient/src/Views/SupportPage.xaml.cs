/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
namespace TransportMobileClient.Views
{
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : BaseContentPage
    {
        public SupportPage()
        {
            // Builds the controls declared in the XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
