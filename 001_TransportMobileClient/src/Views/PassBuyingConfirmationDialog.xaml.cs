/*
 * Code-behind for a XAML-defined Frame whose constructor only loads its compiled markup.
 */
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PassBuyingConfirmationDialog : Frame
	{
		public PassBuyingConfirmationDialog()
		{
			// Builds the XAML-declared children, and named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
