using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.XamlResources
{
    /// <summary>
    /// Merged into the application's resources by App.xaml as an instance, so that
    /// Application.Current.Resources[key] finds its keys (the indexer does not look into
    /// dictionaries merged by Source).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorsYourTicket : ResourceDictionary
    {
        public ColorsYourTicket()
        {
            InitializeComponent();
        }
    }
}
