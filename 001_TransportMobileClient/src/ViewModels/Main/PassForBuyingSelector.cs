/*
 * Chooses which pass to offer for purchase on a route. It keeps the route's passes allowed for the
 * app version. If the user's last pass purchase had delayed activation, it prefers a
 * delayed-activation pass; otherwise it takes the first allowed pass.
 */
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels.Main
{
    /// <summary>
    /// Выбор абонемента для покупки
    /// </summary>
    public class PassForBuyingSelector : IPassForBuyingSelector
    {
        private readonly SqliteRepository _rep;
        private readonly IUserDataStorage _userData;
        private readonly IApp _app;

        public PassForBuyingSelector(SqliteRepository rep, IUserDataStorage userData, IApp app)
        {
            _rep = rep;
            _userData = userData;
            _app = app;
        }
        
        /// <summary>
        /// Returns null when no pass survives the version filter. If the preference applies but no
        /// delayed-activation pass is allowed, it falls back to the first allowed pass.
        /// </summary>
        public async Task<Pass> Invoke(int routeId)
        {
            var allowedPasses = PassVersionFilter.Invoke(await _rep.Passes.ByRoute(routeId), _app.VersionName)
                .ToList();

            if (await IsLastPassBuyingWithDelayedActivation())
            {
                var pass = allowedPasses
                    .FirstOrDefault(x => x.IsDelayedActivation);
                
                if (pass != null)
                {
                    return pass;
                }
            }

            return allowedPasses.FirstOrDefault();
        }

        private async Task<bool> IsLastPassBuyingWithDelayedActivation()
        {
            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            var ticket = await _rep.Tickets.GetLastPassBuying(phoneNumber);
            if (ticket == null)
            {
                return false;
            }

            // A ticket without a PassId looks up id 0. A pass that is not found counts as not
            // delayed-activation.
            var pass = await _rep.Passes.ById(ticket.PassId.GetValueOrDefault());
            return pass?.IsDelayedActivation ?? false;
        }
    }
}
