/*
 * Builds the list of passes offered for purchase. All stored passes are filtered by the app's
 * version name, and each remaining pass becomes a row unless it has no allowed routes. A row
 * carries the buy callback, a period that starts now and ends at the pass's computed end date, and
 * a flag saying whether buying must go straight to direct payment. That flag is decided from the
 * wallet balance, read once for the verified phone. The work runs on a thread-pool task.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class LoadPassesForBuyingInteractor : InteractorBase, ILoadPassesForBuyingInteractor
    {
        private static readonly ILogger Log = Logs.Get<LoadPassesForBuyingInteractor>();

        private readonly SqliteRepository _rep;
        private readonly IApp _app;
        private readonly IUserDataStorage _userData;

        public LoadPassesForBuyingInteractor(SqliteRepository rep, IApp app, IUserDataStorage userData)
        {
            _rep = rep;
            _userData = userData;
            _app = app;
        }

        public Task<List<PassForBuyingRow>> Run(Func<PassForBuyingRow, Task> onBuyPass)
        {
            return Task.Run(async () =>
            {
                var allPasses = await _rep.Passes.All();
                var filteredPasses = PassVersionFilter.Invoke(allPasses, _app.VersionName);

                return await CreateRows(filteredPasses, onBuyPass);
            });
        }

        private async Task<List<PassForBuyingRow>> CreateRows(IEnumerable<Pass> passes, Func<PassForBuyingRow, Task> onBuyPass)
        {
            var phone = await _userData.GetVerifiedPhoneNumber();
            // The balance is read once and used for every row's direct-payment decision.
            var balance = await _userData.GetWalletBalance(phone);
            // now is shared, so all rows show the same start date.
            var now = DateTimeOffset.Now;

            var outRows = new List<PassForBuyingRow>();
            foreach (var pass in passes)
            {
                var row = await CreateRowIfNeeded(pass, onBuyPass, now, balance);
                if (row != null)
                {
                    outRows.Add(row);
                }
            }

            return outRows;
        }

        private async Task<PassForBuyingRow> CreateRowIfNeeded(
            Storage.Pass pass,
            Func<PassForBuyingRow, Task> onBuyPass,
            DateTimeOffset now,
            decimal balance)
        {
            // A pass with no allowed routes is dropped; the region shown comes from the first
            // allowed route.
            var allowedRoutes = await _rep.Passes.AllowedRoutes(pass.Id);
            if (allowedRoutes.Count == 0)
            {
                return null;
            }

            var regionId = allowedRoutes.First().RegionId;
            // True when the balance is below the price or the pass is paid by SBP; for example,
            // balance 100 with price 150 gives true.
            var isDirectPayment = IsDirectPayment.ForPassBuying(pass, balance);

            var row = NewRow(pass, allowedRoutes, regionId, now, onBuyPass, isDirectPayment);
            // Each row is logged at debug level through its ToString.
            Log.Debug(row.ToString());

            return row;
        }

        private static PassForBuyingRow NewRow(
            Storage.Pass pass, IEnumerable<Route> allowedRoutes,
            int regionId,
            DateTimeOffset now,
            Func<PassForBuyingRow, Task> onBuyPass,
            bool isDirectPayment)
        {
            // EndDate is whatever pass.CalculateEndDate returns for the shared start moment.
            return new PassForBuyingRow(
                Source: pass,
                Description: pass.Description + " - " + pass.Price.Formatted() + "₽",
                Region: $"{regionId} - {RegionMap.GetNameById(regionId)}",
                Routes: string.Join(", ", allowedRoutes.Select(x => $"№{x.Number}{x.Letter}")),
                Price: pass.Price,
                RegionId: regionId,
                Name: pass.Description,
                OnBuyPass: onBuyPass,
                IsByDate: pass.IsByDate,
                StartDate: now,
                EndDate: pass.CalculateEndDate(now),
                ExtendedDescription: pass.ExtendedDescription,
                IsDirectPayment: isDirectPayment);
        }
    }
}
