using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BankSelectionDialog : Xamarin.Forms.Frame {
        /// <summary>
        /// Code-behind for a Frame-rooted dialog; bindings expect a BankSelectionDialogVM context.
        /// </summary>
        public BankSelectionDialog() {
            InitializeComponent();
        }
    }
}
