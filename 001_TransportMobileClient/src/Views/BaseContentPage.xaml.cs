/*
 * Makes the page ignore a null BindingContext and put the last non-null one back. Assigning
 * BindingContext inside the change handler fires OnBindingContextChanged again, so a flag stops
 * that nested call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    public partial class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {
            InitializeComponent();
        }

        private object _oldBindingContext;
      

        bool _suspendOnBindingContextChanged;
        protected override void OnBindingContextChanged()
        {
            FixFlickeringOnNullBinding();
            base.OnBindingContextChanged();
        }

        void FixFlickeringOnNullBinding()
        {
            if (_suspendOnBindingContextChanged)
                return;

            _suspendOnBindingContextChanged = true;
            try
            {
                var currentBindingContext = BindingContext;
                // Example: context A, then null, restores A. A later context B replaces A as the
                // stored one.
                if (currentBindingContext == null && _oldBindingContext != null)
                {
                    BindingContext = _oldBindingContext;
                }
                else
                {
                    _oldBindingContext = currentBindingContext;
                }
            }
            finally
            {
                // Reset in finally so the flag never stays set if the assignment throws.
                _suspendOnBindingContextChanged = false;
            }
        }
    }
}
