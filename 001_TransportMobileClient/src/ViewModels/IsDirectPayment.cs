using NLog;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Нужно запускать прямую оплату или все таки может что найдется нужное.
    /// Если денег на счету не хватает - то проверка нужна - кошельки могли пересинхрониться
    /// </summary>
    public static class IsDirectPayment
    {
        private static readonly ILogger Log = Logs.Get(typeof(IsDirectPayment));

        /// <summary>
        /// Перед совершением прямой оплаты, может все-таки найдется чем оплатить.
        /// </summary>
        public static bool ForRoutePayment(Route route, RouteZone zone, bool noPassForPayment, decimal balance)
        {
            var isZonalRoute = zone != null;
            var routePrice = isZonalRoute ? zone.Price : route.Price;

            // Если абонемента нет, но денег не хватает
            var result = noPassForPayment && (balance < routePrice || route.PayBySbp);

            Log.Debug($"ForRoutePayment(): result={result} noPassForPayment={noPassForPayment} balance={balance} routeId={route.RouteId} isZonalRoute={isZonalRoute} routePrice={routePrice} routePayBySbp={route.PayBySbp}");

            return result;
        }

        public static bool ForPassBuying(Pass pass, decimal balance)
        {
            // A pass flagged PayBySbp is always paid directly, whatever the balance; otherwise
            // only when balance is below the price.
            var result = balance < pass.Price || pass.PayBySbp;

            Log.Debug($"ForPassBuying(): {result} balance={balance} pass.Id={pass.Id} pass.Price={pass.Price} pass.PayBySbp={pass.PayBySbp}");

            return result;
        }
    }
}
