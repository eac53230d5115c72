using DryIoc;

using Prism.DryIoc;
using Prism.Ioc;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class ActivePassListPage : BaseContentPage
    {
        public ActivePassListPage()
        {
            // Loads the page markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
