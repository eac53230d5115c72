using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class ActivePassSelectionPage : BaseContentPage
    {
        public ActivePassSelectionPage()
        {
            // Loads the markup layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
