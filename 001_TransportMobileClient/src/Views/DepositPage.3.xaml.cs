namespace TransportMobileClient.Views
{
    using TransportMobileClient.ViewModels;

    using Xamarin.Forms;

    public partial class DepositPage : BaseContentPage
    {
        /// <summary>
        /// Binds controls to view-model properties by name, so these names must match members of
        /// DepositVM.
        /// </summary>
        private void ApplyBindings()
        {
            webView.SetBinding(WebView.SourceProperty, nameof(DepositVM.Url));
            // Two-way by default for CheckBox.IsChecked, so ticking it updates
            // IsAutoReplenishmentEnabled.
            cbIsAutoReplenishmentEnabled.SetBinding(CheckBox.IsCheckedProperty, nameof(DepositVM.IsAutoReplenishmentEnabled));
        }
    }
}
