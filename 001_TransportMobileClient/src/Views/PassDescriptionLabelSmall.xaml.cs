/*
 * Label sized two units above the platform's Small named font size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    public partial class PassDescriptionLabelSmall : Label
    {
        public PassDescriptionLabelSmall()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so it replaces any FontSize set in XAML.
            FontSize = Device.GetNamedSize(NamedSize.Small, this) + 2;
        }
    }
}
