using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TransportMobileClient.ViewModels;

namespace TransportMobileClient.Views
{
    public partial class TicketPage : BaseContentPage
    {
        /// <summary>
        /// Loads the XAML at runtime and binds named elements by hand instead of through generated
        /// field initialisation.
        /// </summary>
        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(TicketPage));
            // FindByName returns null if the XAML lacks this name, so both fields depend on
            // matching x:Name values.
            this.imgCheckMark = this.FindByName<Image>("imgCheckMark");
            this.lblThankYou = this.FindByName<Label>("lblThankYou");
        }
    }
}
