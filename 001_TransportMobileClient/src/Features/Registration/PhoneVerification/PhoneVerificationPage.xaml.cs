/*
 * Code-behind that manages keyboard focus on the phone verification page: tapping an area focuses
 * its entry, the code entry gains focus when its frame becomes visible, and it loses focus when
 * the bound view model raises ValidCodeEntered.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using TransportMobileClient.Features.Registration.PhoneVerification;
using TransportMobileClient.Views;

namespace TransportMobileClient.Features.Registration.PhoneVerification
{
    public partial class PhoneVerificationPage : BaseContentPage
    {
        /// <summary>
        /// The view model whose ValidCodeEntered event is subscribed, kept so the handler can be
        /// removed when the binding context changes.
        /// </summary>
        private PhoneVerificationVM _vm;

        public PhoneVerificationPage()
        {
            InitializeComponent();
        }
        private void PhoneAreaTapped(object sender, EventArgs e)
        {
            if(!phone.IsFocused)
            {
                phone.Focus();
            }
        }

        private void CodeAreaTapped(object sender, EventArgs e)
        {
            if (!code.IsFocused)
            {
                code.Focus();
            }
        }

        private void CodeFrame_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications from the frame are ignored.
            if (e.PropertyName == nameof(Frame.IsVisible))
            {
                if (sender is Frame frame && frame.IsVisible && !code.IsFocused)
                {
                    code.Focus();
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribe from the previous view model first, so a replaced context can no longer
            // unfocus this page's entry.
            if (_vm != null)
            {
                _vm.ValidCodeEntered -= OnValidCodeEntered;
                _vm = null;
            }

            if (BindingContext == null)
            {
                return;
            }

            if (BindingContext is PhoneVerificationVM vm)
            {
                _vm = vm;
                _vm.ValidCodeEntered += OnValidCodeEntered;
            }
        }

        private void OnValidCodeEntered()
        {
            code.Unfocus();
        }
    }
}
