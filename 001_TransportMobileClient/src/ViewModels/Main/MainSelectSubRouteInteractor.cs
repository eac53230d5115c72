/*
 * Decides whether a sub-route must be chosen after a route or pass is selected, and how it is
 * chosen. The route's and pass's SubTripRequire flags decide whether a sub-route is needed.
 * SubTripAskOnline lets the server determine it from the carrier and the vehicle number, and
 * otherwise the manual sub-route page is opened. Both public methods return WithSubRouteSelection
 * false when no sub-route step happens, true with a route when the server determined it, and true
 * with null when manual selection was shown.
 */
using Prism.Navigation;
using Server.Client;
using Server.Client.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main;

/// <summary>
/// Управление подмаршрутами.
/// </summary>
public class MainSelectSubRouteInteractor : InteractorBase
{
    /// <summary>
    /// Set for the duration of GetSubRouteFromServer and cleared in its finally;
    /// AfterRouteSelectionOrPassBuying uses it to ignore a repeated call.
    /// </summary>
    private bool _isGettingSubRouteFromServer;
    private readonly INavigationService _navigation;
    private readonly SqliteRepository _rep;
    private readonly IUserDataStorage _userData;
    private readonly IServerClient _server;
    private readonly IDeviceTime _deviceTime;

    public MainSelectSubRouteInteractor(
        SqliteRepository rep,
        INavigationService navigation,
        IUserDataStorage userData,
        IServerClient server,
        IDeviceTime deviceTime)
    {
        _navigation = navigation;
        _rep = rep;
        _userData = userData;
        _server = server;
        _deviceTime = deviceTime;
    }

    /// <summary>
    /// ServerSubRoute is non-null only when the server determined the sub-route and that route
    /// exists in the local database.
    /// </summary>
    public record AfterRouteSelectionOrPassBuyingResult(bool WithSubRouteSelection, Route? ServerSubRoute);
    
    /// <summary>
    /// Вызывается после выбора маршрута до вызова логики покупки проездного и вызова логики покупки проездного.
    /// </summary>
    public async Task<AfterRouteSelectionOrPassBuyingResult> AfterRouteSelectionOrPassBuying(
        Route route, string? vehicleNumber, bool shouldSelectPass, bool passSubTripRequire)
    {
        // While a pass is still to be chosen, no sub-route step is taken here.
        if (shouldSelectPass)
        {
            Log.Debug($"Сценарий с выбором проездного (RouteId={route.Id}): приложение отображает рутовый маршрут на главном экране, после выбора рутового маршрута НЕ нужно выбирать подмаршрут (ожидаем выбор проездного пользователем)");
            return new(WithSubRouteSelection: false, null);
        }

        Log.Debug($"Сценарий без выбора проездного: RouteId={route.RouteId} route.SubTripRequire={route.SubTripRequire} route.SubTripAskOnline={route.SubTripAskOnline} passSubTripRequire={passSubTripRequire}");

        // A sub-route is needed if either the route or the pass requires one; the step is skipped
        // only when both flags are false.
        if (route.SubTripRequire is false && passSubTripRequire is false)
        {
            Log.Debug($"route.SubTripRequire == false && passSubTripRequire == false: выбор подмаршрута не требуется");
            return new(WithSubRouteSelection: false, null);
        }

        if (_isGettingSubRouteFromServer)
        {
            Log.Debug($"_isGettingSubRouteFromServer == true: игнорируем повторную попытку выбора подмаршрута");
            return new(WithSubRouteSelection: false, null);
        }

        // By this point at least one requirement flag is true, so in effect only SubTripAskOnline
        // decides. Example: SubTripRequire false, passSubTripRequire true and SubTripAskOnline
        // true asks the server, and a null answer falls through to the manual page.
        if (route.SubTripAskOnline && (route.SubTripRequire || passSubTripRequire))
        {
            Log.Debug($"route.SubTripAskOnline == true && (route.SubTripRequire == {route.SubTripRequire} || passSubTripRequire == {passSubTripRequire}): запрашиваем подмаршрут от сервера");
            var serverSubRoute = await GetSubRouteFromServer(route.CarrierId, vehicleNumber);

            if (serverSubRoute != null) // Если удалось определить от сервера подмаршрут (не вернулся RouteDetermined=false)
                return new(WithSubRouteSelection: true, serverSubRoute);
        }

        // Reached when online lookup is off or the server lookup returned null; no pass is given
        // to the page.
        await ShowSubRoutes(SubRouteManualSelectionType.NoPassSelection, null);

        return new(WithSubRouteSelection: true, null);
    }

    public record AfterActivePassSelectionResult(bool WithSubRouteSelection, Route? ServerSubRoute);

    /// <summary>
    /// Вызывается после выбора проездного до вызова логики покупки поездки.
    /// </summary>
    public async Task<AfterActivePassSelectionResult> AfterActivePassSelection(Route route, string? vehicleNumber, ActivePass selectedPass)
    {
        // The decision here rests on the stored pass's SubTripRequire, found by the selected
        // pass's LongTicketTypeId, and not on the route's flag.
        var pass = await _rep.Passes.ById(selectedPass.LongTicketTypeId);
        Log.Debug($"AfterActivePassSelection(): RouteId={route.RouteId} LongTicketTypeId={selectedPass.LongTicketTypeId} route.SubTripRequire={route.SubTripRequire} route.SubTripAskOnline={route.SubTripAskOnline} pass.SubTripRequire={pass.SubTripRequire}");

        if (pass.SubTripRequire is false)
        {
            Log.Debug($"Выбор подмаршрута не требуется ни от сервера, ни вручную: pass.SubTripRequire == false");
            return new(WithSubRouteSelection: false, null);
        }

        if (route.SubTripAskOnline)
        {
            Log.Debug($"pass.SubTripRequire{pass.SubTripRequire} && route.SubTripAskOnline == {route.SubTripAskOnline}: запрашиваем подмаршрут от сервера");

            var serverSubRoute = await GetSubRouteFromServer(route.CarrierId, vehicleNumber);

            if (serverSubRoute != null) // Если удалось определить от сервера подмаршрут (не вернулся RouteDetermined=false)
                return new(WithSubRouteSelection: true, serverSubRoute);
        }

        // The manual fallback hands the selected pass to the sub-route page.
        await ShowSubRoutes(SubRouteManualSelectionType.WithPassSelection, selectedPass);

        return new(WithSubRouteSelection: true, null);
    }

    private async Task<Route?> GetSubRouteFromServer(int carrierId, string? vehicleNumber)
    {
        try
        {
            // Set before the busy message, so a second AfterRouteSelectionOrPassBuying call made
            // in the meantime is ignored.
            _isGettingSubRouteFromServer = true;
            await ShowBusy("Загрузка подмаршрута с сервера...");

            var request = new GetVehicleRouteRequest
            {
                CarrierId = carrierId,
                VehicleNumber = vehicleNumber,
                PhoneNumber = await _userData.GetVerifiedPhoneNumber(),
                DeviceTime = _deviceTime.Now(),
                TariffsFileVersion = await _rep.KeyValues.GetTariffsVersion()
            };

            // Sent with CancellationToken.None, so the lookup cannot be cancelled from here.
            var rsp = await _server.GetVehicleRoute(request, CancellationToken.None);

            if (!rsp.RouteDetermined)
            {
                Log.Warn($"Sub route from server not found: CarrierId={carrierId} VehicleNumber={vehicleNumber}");
                return null;
            }

            Log.Debug($"Sub route from server found: CarrierId={carrierId} VehicleNumber={vehicleNumber} RouteId={rsp.RouteFileId}");

            // The server returns only an id, so the route itself must exist in the local database;
            // if it does not, null is returned after a warning.
            var route = await _rep.Routes.Get(new RouteIdentity(carrierId, rsp.RouteFileId));

            if (route == null)
            {
                Log.Warn($"Sub route in db not found: CarrierId={carrierId} RouteId={rsp.RouteFileId}");
            }

            return route;
        }
        catch (Exception e)
        {
            // Any failure, whether from the request or from the database, is logged and turned
            // into null, so callers fall back to manual selection.
            Log.Error(e, "Ошибка получения подмаршрута с сервера");
            return null;
        }
        finally
        {
            // Cleared on every path, including when null is returned or an exception was caught.
            _isGettingSubRouteFromServer = false;
            await HideBusy();
        }
    }

    private async Task ShowSubRoutes(SubRouteManualSelectionType selectionType, ActivePass? selectedPass)
    {
        await _navigation.ShowSubRouteSelectionPage(selectionType, selectedPass);
    }

    private static readonly NLog.ILogger Log = Logs.Get<MainSelectSubRouteInteractor>();
}
