/*
 * View model with one bindable Url, set once in the constructor from the PDF URL generator for a
 * fixed license document.
 */
using Prism.Mvvm;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class LicenseVM : BindableBase
    {
        string _url;
        public string Url { get => _url; set => SetProperty(ref _url, value); }


        public LicenseVM(IPdfUrlGenerator pdfUrlGenerator)
        {
            Url = pdfUrlGenerator.GetUrlFor("https://docs.example/docs/offer_MP_VB.pdf");
        }
    }
}
