/*
 * Code-behind for a phone verification page that moves keyboard focus between the phone and code
 * entries. Tapping either area focuses its entry, and the code entry also gets focus when its
 * frame becomes visible. The code entry loses focus when the view model raises its valid-code
 * event.
 */
using TransportMobileClient.Features.Registration.PhoneVerification;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneVerificationPage : BaseContentPage
    {
        public PhoneVerificationPage()
        {
            InitializeComponent();
        }

        void PhoneAreaTapped(object sender, EventArgs e)
        {
            if (!phone.IsFocused)
            {
                phone.Focus();
            }
        }

        void CodeAreaTapped(object sender, EventArgs e)
        {
            if (!code.IsFocused)
            {
                code.Focus();
            }
        }

        void CodeFrame_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only visibility changes matter here; any other property change on the frame is
            // ignored.
            if (e.PropertyName != "IsVisible")
                return;
            if (sender is Frame frame && frame.IsVisible && !code.IsFocused)
                code.Focus();
        }

        private PhoneVerificationVM _vm;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detach from the previous view model first, so a replaced context can no longer
            // unfocus this page or hold a reference to it through the handler.
            if(_vm != null)
            {
                _vm.ValidCodeEntered -= OnValidCodeEntered;
                _vm = null;
            }

            if (BindingContext == null)
                return;

            // A context of any other type leaves _vm null, so no handler is attached.
            if(BindingContext is PhoneVerificationVM vm)
            {
                _vm = vm;
                _vm.ValidCodeEntered += OnValidCodeEntered;
            }
        }

        void OnValidCodeEntered()
        {
            code.Unfocus();
        }
    }
}
