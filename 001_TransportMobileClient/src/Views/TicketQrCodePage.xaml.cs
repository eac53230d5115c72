/*
 * Page constructor only loads the layout declared for it in markup.
 */
using TransportMobileClient.ViewModels;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;

namespace TransportMobileClient.Views
{
    public partial class TicketQrCodePage
    {
        public TicketQrCodePage()
        {
            // Named controls stay null until this call runs.
            InitializeComponent();
        }
    }
}
