/*
 * Finds an active pass whose dates overlap a row's date range, returning null without a query when
 * the row has no end date; otherwise the repository returns the overlapping pass or null.
 */
using System;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public class GetActivePassWithOverlappingDatesInteractor : InteractorBase, IGetActivePassWithOverlappingDatesInteractor
    {
        public GetActivePassWithOverlappingDatesInteractor(SqliteRepository rep)
        {
            _rep = rep;
        }

        public async Task<ActivePass> Run(DateTimeOffset rowStartDate, DateTimeOffset? rowEndDate)
        {
            if (rowEndDate == null)
            {
                return null;
            }

            return await _rep.ActivePasses.GetOverlappingPassOrNull(rowStartDate, rowEndDate.Value);
        }

        readonly SqliteRepository _rep;
    }
}
