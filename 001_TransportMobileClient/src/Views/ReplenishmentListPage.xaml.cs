/*
 * Page code-behind whose compiled XAML layout is built when the page is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplenishmentListPage : BaseContentPage
    {
        public ReplenishmentListPage()
        {
            // Named XAML elements stay null until this call builds the layout.
            InitializeComponent();
        }
    }
}
