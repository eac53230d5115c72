/*
 * Page code-behind that builds its XAML layout and, from a tap handler, gives keyboard focus to
 * the phone control.
 */
namespace TransportMobileClient.Features.Registration.TelegramPhoneVerification
{
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class TelegramPhoneVerificationPage : TransportMobileClient.Views.BaseContentPage
	{
		public TelegramPhoneVerificationPage() : base()
		{
			// Creates the XAML-declared controls, including phone, which the tap handler uses.
			this.InitializeComponent();
		}

		private void PhoneAreaTapped(object sender, EventArgs e)
		{
			// Calls Focus only when phone lacks focus; otherwise the tap does nothing.
			if (!phone.IsFocused)
			{
				phone.Focus();
			}
		}
	}
}
