using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckPage : BaseContentPage
    {
        /// <summary>
        /// Shows the ticket's check at the view model's Url.
        /// </summary>
        public CheckPage()
        {
            InitializeComponent();
        }
    }
}
