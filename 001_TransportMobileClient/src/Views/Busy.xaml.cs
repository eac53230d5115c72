using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    /// <summary>
    /// The overlay a page lays over its content while its BusyVM (the binding context) is shown.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Busy : Grid
    {
        public Busy()
        {
            InitializeComponent();
        }
    }
}
