// Stand-in for Prism.Forms (Prism.Services.Dialogs), written for this project from its callers; not the maker's code.
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    /// <summary>Set on a dialog's root view: its width as a share of the page's, and the style of the mask
    /// (a BoxView) laid between the page and the dialog.</summary>
    public static class DialogLayout
    {
        public static readonly BindableProperty RelativeWidthRequestProperty = BindableProperty.CreateAttached(
            "RelativeWidthRequest", typeof(double), typeof(DialogLayout), 0d);

        public static readonly BindableProperty MaskStyleProperty = BindableProperty.CreateAttached(
            "MaskStyle", typeof(Style), typeof(DialogLayout), null);

        public static double GetRelativeWidthRequest(BindableObject bindable) => (double)bindable.GetValue(RelativeWidthRequestProperty);

        public static void SetRelativeWidthRequest(BindableObject bindable, double value) => bindable.SetValue(RelativeWidthRequestProperty, value);

        public static Style GetMaskStyle(BindableObject bindable) => (Style)bindable.GetValue(MaskStyleProperty);

        public static void SetMaskStyle(BindableObject bindable, Style value) => bindable.SetValue(MaskStyleProperty, value);
    }
}
