/*
 * Plays a confirmation animation with a sound whenever the bound ticket view model raises
 * TicketConfirmed, subscribing to whichever view model is the current binding context.
 */
using System;
using System.Threading.Tasks;
using TransportMobileClient.Services;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    public partial class TicketPage : BaseContentPage
    {
        private readonly ISoundService _soundService;

        public TicketPage(ISoundService soundService)
        {
            _soundService = soundService;
            InitializeComponent();
        }

        /// <summary>
        /// Holds the view model whose event is currently subscribed, so the handler can be detached
        /// later.
        /// </summary>
        private TicketVM? _vm;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribing first stops a previously bound view model from still animating this
            // page.
            if (_vm != null)
            {
                _vm.TicketConfirmed -= OnTicketConfirmed;
                _vm = null;
            }

            if (BindingContext == null)
                return;

            // Any other context type leaves _vm null, so no animation runs.
            if (BindingContext is TicketVM vm)
            {
                _vm = vm;
                _vm.TicketConfirmed += OnTicketConfirmed;
            }
        }

        private async void OnTicketConfirmed()
        {
            // Reset both opacities and the scale so a repeated confirmation restarts from the check mark.
            imgCheckMark.Scale = 1;
            imgCheckMark.Opacity = 1;
            lblThankYou.Opacity = 0;

            // Starting the scale before the sound lets both run together.
            var checkMarkTask = imgCheckMark.ScaleTo(2.5, 250);
            _soundService.TicketVerified();
            await checkMarkTask;

            // The enlarged check mark stays visible 2.5 seconds before the thank-you label
            // replaces it.
            await Task.Delay(2500);

            imgCheckMark.Opacity = 0;
            lblThankYou.Opacity = 1;
        }
    }
}
