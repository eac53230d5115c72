// Stand-in for Prism.Forms (Prism.Services), written for this project from its callers; not the maker's code.
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        /// <returns>True when the accept button was chosen.</returns>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    /// <summary>Alerts through the current page's DisplayAlert, which the platform answers.</summary>
    public class PageDialogService : IPageDialogService
    {
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            var page = PageUtilities.GetCurrentPage(Application.Current);
            return page.DisplayAlert(title, message, acceptButton, cancelButton);
        }
    }
}
