/*
 * Holds the address read from the Url navigation parameter during initialization and raises change
 * notification so bindings pick it up.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace TransportMobileClient.ViewModels
{
    public class CheckVM : BindableBase, IInitialize
    {
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        public void Initialize(INavigationParameters parameters)
        {
            Url = parameters.GetValue<string>("Url");
        }

        string _url;
    }
}
