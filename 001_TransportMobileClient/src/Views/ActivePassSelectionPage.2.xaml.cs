using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class ActivePassSelectionPage : BaseContentPage
    {
        /// <summary>
        /// Logic lives in ActivePassSelectionVM, bound through the XAML DataType.
        /// </summary>
        public ActivePassSelectionPage()
        {
            // Builds the XAML tree; info panel and list share row 2.
            InitializeComponent();
        }
    }
}
