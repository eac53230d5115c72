using TransportMobileClient.Infrastructures;
using TransportMobileClient.ViewModels;
using TransportMobileClient.Views.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketSymbolDemoPage : BaseContentPage
    {




    }
}
