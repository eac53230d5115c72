/*
 * Shows dialogs asynchronously: info, error, a yes/no question, pass-buying confirmation, region
 * selection and bank selection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient
{
    public interface IAppDialogService
    {
        bool IsDialogShown { get; }
        Task ShowInfo(string message);
        Task ShowError(string message);
        Task<bool> AskYesNo(string message);
        /// <summary>
        /// canCancel defaults to true; pass false to show the region selection without the option
        /// to cancel.
        /// </summary>
        Task<RegionVM> ShowRegionSelection(List<RegionVM> regions, bool canCancel = true);
        Task<bool> ShowPassBuyingConfirmation(PassForBuyingConfirmationArgs args);
        Task<BankVM> ShowBankSelection(List<BankVM> banks);
    }
}
