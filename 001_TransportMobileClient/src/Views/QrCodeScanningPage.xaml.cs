/*
 * Code-behind for the QR scanning page; the constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TransportMobileClient.Views;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class QrCodeScanningPage : BaseContentPage
    {
        public QrCodeScanningPage()
        {
            InitializeComponent();
        }
    }
}
