/*
 * View model for a loading popup: Text is bindable and starts with a loading message, and
 * navigation parameters are accepted but ignored.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace TransportMobileClient.ViewModels
{
    public class IndicatorPopupVM : BindableBase, IInitialize
    {
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        public void Initialize(INavigationParameters parameters)
        {

        }

        string _text = "Загрузка...";
    }
}
