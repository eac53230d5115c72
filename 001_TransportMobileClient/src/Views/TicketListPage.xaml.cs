/*
 * Page code-behind that only builds its layout from XAML.
 */
using Xamarin.Forms;
using Prism.Navigation;

namespace TransportMobileClient.Views
{
    public partial class TicketListPage : BaseContentPage
    {
        public TicketListPage()
        {
            // Creates the XAML-declared controls; any access to them must come after.
            InitializeComponent();
        }

    }
}
