using FFImageLoading;
using FFImageLoading.Svg.Forms;
using TransportMobileClient.Services.XamarinService;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]

  public partial class PayTypeSelectionPage : BaseContentPage
  {
    /// <summary>
    /// Builds the info frame, its separator and the pay type list in a vertical stack. Bindings use
    /// property names only, so they resolve against whatever BindingContext the page holds.
    /// </summary>
    private View BuildPayTypeLayout()
    {
      var infoFrame = new Frame();
      infoFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(PayTypeSelectionVM.IsInfoVisible));

      var infoLabel = new Label();
      infoLabel.SetBinding(Label.TextProperty, nameof(PayTypeSelectionVM.Info));
      infoFrame.Content = infoLabel;

      // Shares the IsInfoVisible binding with the frame, so the one-pixel line shows and hides
      // together with the message.
      var infoSeparator = new BoxView { HeightRequest = 1 };
      infoSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(PayTypeSelectionVM.IsInfoVisible));

      var payTypesList = new ListView();
      payTypesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(PayTypeSelectionVM.PayTypes));

      return new StackLayout
      {
        Children =
        {
          infoFrame,
          infoSeparator,
          payTypesList
        }
      };
    }
  }
}
