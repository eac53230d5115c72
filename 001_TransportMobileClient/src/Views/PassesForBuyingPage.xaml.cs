using System;
using Xamarin.Forms;

namespace TransportMobileClient.Views
{
    public partial class PassesForBuyingPage : BaseContentPage
    {
        public PassesForBuyingPage()
        {
            InitializeComponent();
        }

        private void OnRegionAreaTapped(object sender, EventArgs e)
        {
            // Focusing the picker opens its selection dialog, so tapping the region area opens the
            // picker.
            regionPicker.Focus();
        }
    }
}
