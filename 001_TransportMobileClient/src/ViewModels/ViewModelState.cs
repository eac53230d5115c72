/*
 * Holds one view-model instance per screen, and each Reset method swaps in a fresh record,
 * discarding the values entered so far.
 */
namespace TransportMobileClient.ViewModels;

public class ViewModelState
{
	public Main MainVM { get; private set; } = new Main();

	public PhoneVerification PhoneVerificationVM { get; private set; } = new();

	public TelegramPhoneVerification TelegramPhoneVerificationVM { get; private set; } = new();

	/// <summary>
	/// Replaces the object rather than clearing it, so code still holding the old Main keeps its
	/// values.
	/// </summary>
	public void ResetMain()
	{
		MainVM = new Main();
	}

	public void ResetPhoneVerification()
	{
		PhoneVerificationVM = new PhoneVerification();
	}

	public void ResetTelegramPhoneVerification()
	{
		TelegramPhoneVerificationVM = new TelegramPhoneVerification();
	}

	public record Main
	{
		/// <summary>
		/// Starts with all three parts null, and the getters below read through to whichever
		/// RouteState is current.
		/// </summary>
		public RouteState RouteState { get; set; } = new (null, null, null);

		public Storage.Route? Route => RouteState.Route;

		public Services.QRCode.RouteQr? RouteQr => RouteState.RouteQr;

		public RouteZone? RouteZone => RouteState.Zone;
	}

	public record PhoneVerification
	{
		public string? PhoneNumber { get; set; }

		public string? Code { get; set; }

		public bool IsLicenseRead { get; set; }

		public bool IsCodeRequested { get; set; }
	}

	/// <summary>
	/// Unlike PhoneVerification, it keeps no code and no code-requested flag.
	/// </summary>
	public record TelegramPhoneVerification
	{
		public string? PhoneNumber { get; set; }

		public bool IsLicenseRead { get; set; }
	}
}
