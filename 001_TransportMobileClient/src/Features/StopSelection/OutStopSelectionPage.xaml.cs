/*
 * Code-behind for a XAML page derived from BaseContentPage, whose markup is compiled at build
 * time.
 */
using TransportMobileClient.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Features.StopSelection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OutStopSelectionPage : BaseContentPage
	{
		public OutStopSelectionPage()
		{
			// Builds the controls declared in the paired XAML; named elements stay null until this
			// runs.
			InitializeComponent();
		}
	}
}
