/*
 * Wraps page content in a shared XAML layout; children nested in markup go to Body, which forwards
 * them into the BodyContent holder.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("Body")]
    public partial class PageTemplate : ContentView
    {
        public PageTemplate()
        {
            // Must run before Body is used, because it assigns BodyContent, which Body reads and
            // writes.
            InitializeComponent();
        }

        public View Body
        {
            get => BodyContent.Content;
            set => BodyContent.Content = value;
        }
    }
}
