/*
 * Finds the active pass whose dates overlap the given start date and an end date that may be null.
 */
using System;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public interface IGetActivePassWithOverlappingDatesInteractor : IInteractorBase
    {
        Task<ActivePass> Run(DateTimeOffset rowStartDate, DateTimeOffset? rowEndDate);
    }
}
