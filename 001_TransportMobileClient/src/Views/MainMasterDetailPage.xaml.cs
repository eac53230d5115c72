/*
 * A flyout page whose only code builds its layout from the paired XAML markup.
 */
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    /// <summary>
    /// Главная страница
    /// </summary>
    public partial class MainMasterDetailPage : FlyoutPage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public MainMasterDetailPage()
        {
            // Builds the XAML-declared elements, so it must run before any code touches them.
            InitializeComponent();
        }
    }
}
