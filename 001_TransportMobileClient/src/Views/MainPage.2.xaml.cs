using Prism.Events;
using TransportMobileClient.Models.Events;
using TransportMobileClient.ViewModels.Main;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BaseContentPage
    {
        /// <summary>
        /// InitializeComponent loads the compiled XAML; controls are null until it runs.
        /// </summary>
        public MainPage() => InitializeComponent();

    }
}
