/*
 * Builds display rows for the user's active passes, read from local storage by the verified phone
 * number. One overload returns rows for all active passes. The other takes a route and first
 * narrows the passes through GetPassesForPayment to those usable on that route. Each row needs the
 * pass type and its allowed routes, so an active pass whose type is unknown, or whose type has no
 * allowed routes, yields no row. Both overloads do their work on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class LoadActivePassesInteractor : InteractorBase, ILoadActivePassesInteractor
    {
        private readonly SqliteRepository _rep;
        private readonly IUserDataStorage _userData;

        public LoadActivePassesInteractor(SqliteRepository rep, IUserDataStorage userData)
        {
            _rep = rep;
            _userData = userData;
        }

        public Task<List<ActivePassRow>> Run()
        {
            return Task.Run(async () =>
           {
               var phoneNumber = await _userData.GetVerifiedPhoneNumber();
               var allActivePasses = await _rep.ActivePasses.ByPhone(phoneNumber);
               return await CreateRows(allActivePasses);
           });
        }

        /// <summary>
        /// Для кнопки купить абонемент на маршруте
        /// </summary>
        public Task<List<ActivePassRow>> Run(int routeId)
        {
            return Task.Run(async () =>
            {
                var allRoutePasses = await _rep.Passes.ByRoute(routeId);
                // A route with no passes returns an empty list before the phone number or the
                // active passes are read.
                if (allRoutePasses.Count == 0)
                {
                    return new List<ActivePassRow>();
                }

                var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                var allActivePasses = await _rep.ActivePasses.ByPhone(phoneNumber);

                // Only the filtered Passes are used here; the counts and ActivatedPass are
                // ignored.
                var passesForPayment = GetPassesForPayment.Run(allActivePasses, allRoutePasses, DateTime.Now);
                return await CreateRows(passesForPayment.Passes.Select(x => x.ActivePass));
            });
        }

        private async Task<List<ActivePassRow>> CreateRows(IEnumerable<ActivePass> allActivePasses)
        {
            var outRows = new List<ActivePassRow>();
            // Rows are built one at a time in input order, and each row does its own storage
            // lookups.
            foreach (var activePass in allActivePasses)
            {
                var row = await CreateRowIfNeeded(activePass);
                if (row != null)
                {
                    outRows.Add(row);
                }
            }

            return outRows;
        }

        private async Task<ActivePassRow> CreateRowIfNeeded(ActivePass activePass)
        {
            var pass = await _rep.Passes.ById(activePass.LongTicketTypeId);
            if (pass == null)
            {
                return null;
            }

            var allowedRoutes = await _rep.Passes.AllowedRoutes(pass.Id);
            if (allowedRoutes.Count == 0)
            {
                return null;
            }

            // The region comes from the first allowed route, so a pass valid in several regions
            // still shows only that one.
            var regionId = allowedRoutes.First().RegionId;
            return NewRow(pass, activePass, allowedRoutes, regionId);
        }

        private static ActivePassRow NewRow(
            Storage.Pass pass,
            ActivePass activePass,
            IEnumerable<Route> allowedRoutes,
            int regionId)
        {
            // Routes lists each allowed route as № plus its number and letter; for example, Number
            // 5 with Letter A gives №5A. All dates are converted to local time for display.
            return new ActivePassRow(
                Source: activePass,
                Description: pass.Description + " - " + pass.Price.Formatted() + "₽",
                Date: activePass.LastStatusDateTime.ToLocalTime(),
                Region: $"{regionId} - {RegionMap.GetNameById(regionId)}",
                Routes: string.Join(", ", allowedRoutes.Select(x => $"№{x.Number}{x.Letter}")),

                // кописта - но здесь полезнее выглядит
                RemaingTravelCount: activePass.RemainingTravelCount,
                Name: pass.Description,
                Price: pass.Price,
                RegionName: RegionMap.GetNameById(regionId),
                TravelCount: pass.TravelCount,
                IsByDate: pass.IsByDate,
                IsDelayedActivation: pass.IsDelayedActivation,
                ExtendedDescription: pass.ExtendedDescription,
                BeginDateTime: GetBeginDate(pass, activePass).ToLocalTime(),
                EndDateTime: activePass.EndDateTime?.ToLocalTime());
        }

        private static DateTimeOffset GetBeginDate(Storage.Pass pass, ActivePass activePass)
        {
            // A delayed-activation pass starts at its first use, or at the date it was added if it
            // has not been used yet; any other pass starts when it was added.
            if (pass.IsDelayedActivation)
            {
                return activePass.DateFirstUse ?? activePass.DateAdded;
            }

            return activePass.DateAdded;
        }
    }
}
