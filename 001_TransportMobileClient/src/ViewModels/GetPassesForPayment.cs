/*
 * Filters the user's active passes down to those that can pay a fare on a route. Each active pass
 * is matched by LongTicketTypeId to a pass in the route's list and is skipped when there is no
 * match, when it is by-date and past its end, or when it is by-count with no rides left. Surviving
 * passes are wrapped as PassForPayment in input order, and delayed-activation and by-count passes
 * are counted separately so the UI can mark them. The result also carries the one
 * delayed-activation pass that already has an end date, but only when there is exactly one such
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Возвращает все действующие оплаченные абонементы + информация для их маркировки (для отображения в UI)
    /// </summary>
    internal static class GetPassesForPayment
    {
        /// <summary>
        /// The caller in LoadActivePassesInteractor passes DateTime.Now, which is compared against
        /// end dates converted to local time.
        /// </summary>
        public static PassesForPayment Run(List<ActivePass> allActivePasses, List<Pass> allRoutePasses, DateTime now)
        {
            var result = new List<PassForPayment>();
            var delayedActivationPasses = 0;
            var byCountPasses = 0;

            // Если абонемент с отложенной активацией один.
            PassForPayment activatedPassForPayment = null;
            var activated = 0;

            foreach (var activePass in allActivePasses)
            {
                // Only pass types found in the route's own list can be used, so an active pass for
                // another route's type is skipped.
                var appPass = allRoutePasses.FirstOrDefault(x => x.Id == activePass.LongTicketTypeId);
                if (appPass == null)
                {
                    continue;
                }

                var isNotExpired = true;
                if (appPass.IsByDate)
                {
                    // EndDateTime is converted to local time before comparing with now. A by-date
                    // pass without an end date is dropped, unless it is a delayed-activation pass
                    // not yet activated.
                    var endDate = activePass.EndDateTime?.ToLocalTime();
                    isNotExpired = endDate > now || (endDate == null && appPass.IsDelayedActivation);
                }

                var isActive = true;
                // A by-count pass with zero or fewer remaining rides is inactive; a pass that is
                // both by-date and by-count must pass both checks.
                if (appPass.IsByCount)
                {
                    var count = activePass.RemainingTravelCount;
                    isActive = count > 0;
                }

                if (!isActive || !isNotExpired)
                {
                    continue;
                }

                var passForPayment = new PassForPayment(appPass, activePass);
                // Because of the else-if, a delayed-activation pass that is also by-count adds
                // only to DelayedActivationPassCount.
                if (appPass.IsDelayedActivation)
                {
                    delayedActivationPasses++;

                    // An end date on a delayed-activation pass marks it as already activated.
                    if (passForPayment.ActivePass.EndDateTime != null)
                    {
                        activatedPassForPayment = passForPayment;
                        activated++;
                    }
                }
                else if (appPass.IsByCount)
                {
                    byCountPasses++;
                }

                result.Add(passForPayment);
            }

            // If two passes are activated, for example activated == 2, ActivatedPass is null even
            // though both are still in Passes.
            return new PassesForPayment(result, delayedActivationPasses, byCountPasses, activated == 1 ? activatedPassForPayment : null);
        }

        public record PassesForPayment(
            List<PassForPayment> Passes,
            int DelayedActivationPassCount,
            int ByCountPassCount,
            PassForPayment ActivatedPass);
    }
}
