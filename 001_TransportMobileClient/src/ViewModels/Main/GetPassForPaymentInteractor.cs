/*
 * Finds the pass a user should pay with on a route. It loads the route's passes and the active
 * passes for the verified phone number. GetPassesForPayment splits them as of the current time,
 * and then one pass is chosen. The work runs inside Task.Run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels.Main;

public record PassForPaymentSearchResult(PassForPayment? PassForPayment, int PassTypeToSelectCount);

public class GetPassForPaymentInteractor : IGetPassForPaymentInteractor
{
    public GetPassForPaymentInteractor(IUserDataStorage userData, SqliteRepository rep)
    {
        _userData = userData;
        _rep = rep;
    }

    private readonly IUserDataStorage _userData;
    private readonly SqliteRepository _rep;


    /// <summary>
    /// Null means the route has no passes or none qualifies. A result with a null pass and count 2
    /// asks the user to choose a pass type.
    /// </summary>
    public Task<PassForPaymentSearchResult?> Run(int routeId)
    {
        return Task.Run(async () =>
        {
            var allRoutePasses = await _rep.Passes.ByRoute(routeId);
            if (allRoutePasses.Count == 0)
                return null;

            var verifiedPhoneNumber = await _userData.GetVerifiedPhoneNumber();
            var activePasses = await _rep.ActivePasses.ByPhone(verifiedPhoneNumber);

            var passesForPayment = GetPassesForPayment.Run(activePasses, allRoutePasses, DateTime.Now);

            // With both delayed-activation and by-count passes and nothing activated yet, no
            // automatic choice is made.
            if (passesForPayment.DelayedActivationPassCount > 0 &&
                passesForPayment.ByCountPassCount > 0 &&
                passesForPayment.ActivatedPass is null)
            {
                return new PassForPaymentSearchResult(null, 2);
            }

            var passForPayment = ChoosePass(passesForPayment);
            if (passForPayment is null)
                return null;

            return new PassForPaymentSearchResult(passForPayment, 0);
        });
    }

    /// <summary>
    /// The priority is the activated pass, then the by-date pass ending latest, then the by-count
    /// pass with the oldest LastStatusDateTime. For example, by-date passes ending on day 10 and
    /// day 20 yield the day-20 one.
    /// </summary>
    private static PassForPayment? ChoosePass(GetPassesForPayment.PassesForPayment passesForPayment)
    {
        if (passesForPayment.ActivatedPass is not null)
            return passesForPayment.ActivatedPass;

        var passes = passesForPayment.Passes;

        var passByDate = passes
            .Where(x => x.Pass.IsByDate)
            .OrderByDescending(x => x.ActivePass.EndDateTime)
            .FirstOrDefault();
        if (passByDate is not null)
            return passByDate;

        return passes
            .Where(x => x.Pass.IsByCount)
            .OrderBy(x => x.ActivePass.LastStatusDateTime)
            .FirstOrDefault();
    }
}
