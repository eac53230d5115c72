/*
 * Code-behind for a XAML page whose constructor only loads the markup-defined controls.
 */
namespace TransportMobileClient.Features.StopSelection
{
    public partial class InStopSelectionPage
    {
        public InStopSelectionPage()
        {
            InitializeComponent();
        }
    }
}
