/*
 * Loads pass-for-buying rows; each row's buy action awaits the given onBuyPass callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels
{
    public interface ILoadPassesForBuyingInteractor : IInteractorBase
    {
        Task<List<PassForBuyingRow>> Run(Func<PassForBuyingRow, Task> onBuyPass);
    }
}
