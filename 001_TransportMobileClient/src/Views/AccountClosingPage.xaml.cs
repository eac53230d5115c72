/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time and loaded by
 * the constructor.
 */
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountClosingPage : BaseContentPage
    {
        public AccountClosingPage()
        {
            InitializeComponent();
        }
    }
}
