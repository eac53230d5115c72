// Stand-in for Prism.Forms, written for this project from its callers; not the maker's code.
// The XAML namespace the pages use for PrismApplication, ViewModelLocator and DialogLayout.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs")]
