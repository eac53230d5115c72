using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using TransportMobileClient.ViewModels;
using TransportMobileClient.Views.Components;
using ZXing.Net.Mobile.Forms;

namespace TransportMobileClient.Views
{
    public partial class PassesForBuyingPage : BaseContentPage
    {
        #region Конструкторы
        /// <summary>
        /// Builds the controls declared in this page's XAML; nothing on the page exists until this
        /// runs.
        /// </summary>
        public PassesForBuyingPage() => InitializeComponent();
        #endregion
    }
}
