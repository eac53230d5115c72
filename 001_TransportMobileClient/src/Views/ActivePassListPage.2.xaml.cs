using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class ActivePassListPage : BaseContentPage
    {
		public ActivePassListPage ()
		{
			var infoLabel = new Label();
			infoLabel.SetBinding(Label.TextProperty, nameof(ActivePassListVM.Info));
			infoLabel.SetBinding(Label.IsVisibleProperty, nameof(ActivePassListVM.IsInfoVisible));

			var infoFrame = new Frame
			{
				Content = infoLabel
			};
			// Hiding the frame too avoids an empty bordered box when there is no message.
			infoFrame.SetBinding(Frame.IsVisibleProperty, nameof(ActivePassListVM.IsInfoVisible));

			var passList = new ListView
			{
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			passList.SetBinding(ListView.ItemsSourceProperty, nameof(ActivePassListVM.ActivePasses));
			// SelectedItem binds two-way by default, so a tap sets the view model's selected pass.
			passList.SetBinding(ListView.SelectedItemProperty, nameof(ActivePassListVM.SelectedActivePass));

			var buyButton = new Button();
			buyButton.SetBinding(Button.CommandProperty, nameof(ActivePassListVM.ShowPassesForBuyingCmd));

			Content = new StackLayout
			{
				Children =
				{
					infoFrame,
					passList,
					buyButton
				}
			};
		}
	}
}
