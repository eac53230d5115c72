using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class PayTypeSelectionPage : BaseContentPage
    {
        /// <summary>
        /// Code-behind only loads the XAML layout; selection logic lives elsewhere.
        /// </summary>
        public PayTypeSelectionPage()
        {
            // Must run first so named XAML elements exist before use.
            InitializeComponent();
        }
    }
}
