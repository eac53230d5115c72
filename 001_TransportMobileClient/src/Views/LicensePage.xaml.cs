/*
 * Code-behind for a XAML-defined page derived from BaseContentPage, with no logic of its own.
 */
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : BaseContentPage
    {
        public LicensePage()
        {
            // Creates the page's controls from its compiled XAML markup.
            InitializeComponent();
        }
    }
}
