using System.Drawing;

using TransportMobileClient.Models;
using TransportMobileClient.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Color = Xamarin.Forms.Color;

namespace TransportMobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivePassSelectionPage : BaseContentPage
	{
	}
}
