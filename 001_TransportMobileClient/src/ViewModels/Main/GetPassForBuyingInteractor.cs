/*
 * Decides whether a pass should be offered for purchase on a route, returning the pass to buy or
 * null when buying is not needed. The checks run in a fixed order. An existing pass for payment
 * ends it before the selector is even queried. Then the selector must offer a pass. Then the last
 * ticket is checked, and it blocks buying only when it already buys that same pass and is
 * confirmed or still processing.
 */
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main;

public class GetPassForBuyingInteractor
{
    public GetPassForBuyingInteractor(IPassForBuyingSelector passForBuyingSelector)
    {
        _passForBuyingSelector = passForBuyingSelector;
    }

    private static readonly ILogger Log = Logs.Get<GetPassForBuyingInteractor>();
    private readonly IPassForBuyingSelector _passForBuyingSelector;


    /// <summary>
    /// Null means no purchase is needed or no pass is available.
    /// </summary>
    public async Task<Pass?> Run(int routeId, Ticket? lastTicket, bool hasPassForPayment)
    {
        if (hasPassForPayment)
        {
            Log.Debug("Активный проездной есть, покупать НЕ нужно");
            return null;
        }

        var passToBuy = await _passForBuyingSelector.Invoke(routeId);
        if (passToBuy is null)
        {
            Log.Debug("НЕТ доступного проездного для покупки");
            return null;
        }

        if (lastTicket is null)
        {
            Log.Debug("Последнего билета не существует, покупать НУЖНО");
            return passToBuy;
        }

        // A last ticket for a different pass, or for this pass in any other state, falls through
        // to the final branch and the pass is offered again.
        if (lastTicket is {IsPassForBuying: true, PassId: not null} && lastTicket.PassId == passToBuy.Id)
        {
            if (lastTicket.State == TicketState.Confirmed)
            {
                Log.Debug($"Последний билет - это одобренный проездной, покупать НЕ нужно | {nameof(lastTicket.PassId)}={lastTicket.PassId}");
                return null;
            }

            if (lastTicket.IsProcessing)
            {
                Log.Debug($"Последний билет - это проездной в процессе оформления, покупать НЕ нужно | {nameof(lastTicket.PassId)}={lastTicket.PassId}");
                return null;
            }
        }

        Log.Debug("Остальные случаи: покупать НУЖНО");
        return passToBuy;
    }
}
