using Prism.Events;
using TransportMobileClient.Views;
using TransportMobileClient.ViewModels;
using Xamarin.Forms.Xaml;
using TransportMobileClient.Events;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayTypeSelectionPage : BaseContentPage
    {
        /// <summary>
        /// Builds the page from its compiled XAML; no code-behind logic is attached.
        /// </summary>
        public PayTypeSelectionPage()
        {
            InitializeComponent();
        }
    }
}
