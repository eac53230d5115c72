/*
 * Builds the Separator view by loading its XAML layout when constructed.
 */
namespace TransportMobileClient.Views
{
    public partial class Separator
    {
        public Separator()
        {
            InitializeComponent();
        }
    }
}
