/*
 * Label sized from the platform's Micro named font size, plus an increment that depends on the
 * platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    public partial class PassDescriptionLabelMicro : Label
    {
        public PassDescriptionLabelMicro()
        {
            InitializeComponent();

            bool isAndroid = Device.RuntimePlatform == Device.Android;
            // Adds 3 on Android and 1 elsewhere; it runs after InitializeComponent, so it replaces
            // any FontSize set in XAML.
            FontSize = Device.GetNamedSize(NamedSize.Micro, this) + (isAndroid ? 3 : 1);
        }
    }
}
