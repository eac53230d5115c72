using System.ComponentModel;
using Xamarin.Forms;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class DepositPage : BaseContentPage
    {
        private string _lastUrl;

        public DepositPage()
        {
            InitializeComponent();
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // A repeat Navigating event for the same URL returns early, leaving e.Cancel at its
            // default so the load goes ahead, and the view model is neither asked nor notified a
            // second time.
            if (_lastUrl == e.Url)
            {
                return;
            }

            _lastUrl = e.Url;

            // Navigation is cancelled only when the view model says so; it is then notified of the
            // URL either way. A BindingContext that is not DepositVM throws here.
            e.Cancel = ((DepositVM)BindingContext).ShouldCancelNavigationToUrl(e.Url);
            ((DepositVM)BindingContext).OnUrlNavigating(e.Url);
        }

        private void OnCodeAreaTapped(object sender, System.EventArgs e)
        {
            if (!this.code.IsFocused)
            {
                this.code.Focus();
            }
        }

        private void OnCodeFramePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Frame.IsVisible))
            {
                return;
            }
            
            // Focuses the code field only when the frame becomes visible, not when it hides.
            if (sender is Frame codeFrame && codeFrame.IsVisible && !this.code.IsFocused)
            {
                this.code.Focus();
            }
        }

        private void OnAutoReplanishmentTextTapped(object sender, System.EventArgs e)
        {
            this.cbIsAutoReplenishmentEnabled.IsChecked = !this.cbIsAutoReplenishmentEnabled.IsChecked;
        }
    }
}
