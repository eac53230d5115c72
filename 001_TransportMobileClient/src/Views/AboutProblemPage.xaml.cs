/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutProblemPage : BaseContentPage
    {
        public AboutProblemPage()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
