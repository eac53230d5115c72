/*
 * Code-behind for a Frame whose layout is declared in XAML and compiled ahead of time.
 */
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class RegionSelectionDialog : Xamarin.Forms.Frame {
        public RegionSelectionDialog() {
            // Builds the XAML-declared content; without it the frame shows nothing.
            InitializeComponent();
        }
    }
}
