/*
 * Code-behind for a Grid view whose layout its XAML markup builds when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
	public partial class TitleView : Grid
	{
        public TitleView()
		{
			InitializeComponent();
        } 
    }
}
