using BriroDor.common.xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketSymbolDemoPage : BaseContentPage
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TicketSymbolDemoPage"/> class.
            /// </summary>
            public TicketSymbolDemoPage()
            {
                // Builds the view tree from the compiled XAML markup; named elements stay null
                // until this call runs.
                InitializeComponent();
            }
        }
}
