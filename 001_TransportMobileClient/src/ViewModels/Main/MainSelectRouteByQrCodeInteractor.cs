/*
 * Lets the user pick a new route by scanning a QR code. Run first checks that a tariffs version is
 * stored, then scans the code and turns it into a RouteQr. Links with two fixed URL prefixes are
 * resolved by the server; any other code is parsed locally. Run then looks the route up in the
 * SQLite repository, passes a new RouteState to SetRouteStateRequested subscribers and saves the
 * route's region. Each failure is raised as a private exception type, and HandleException maps
 * that type to a log entry, an error dialog or the no-tariffs event.
 */
using Prism.Navigation;
using Server.Client;
using Server.Client.Models;
using Server.Client.Models.Data;
using System;
using System.Threading.Tasks;
using TransportMobileClient.Services.QRCode;
using TransportMobileClient.Services.Scanner;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main;

/// <summary>
/// Выбор нового маршрута по сканированному qr-коду.
/// </summary>
public class MainSelectRouteByQrCodeInteractor : InteractorBase
{
    private readonly SqliteRepository _rep;
    private readonly IAppDialogService _dialogs;
    private readonly IBarcodeScanner _barcodeScanner;
    private readonly SaveSelectedRouteRegionIdIfNew _saveSelectedRouteRegionIdIfNew;
    private readonly IServerClient _server;
    private readonly IUserDataStorage _userData;
    private readonly IDevice _device;

    /// <summary>
    /// Raised from HandleException when no tariffs version is stored; if nobody has subscribed,
    /// nothing is shown.
    /// </summary>
    public event Func<Task>? ShowNoTariffsErrorRequested;

    /// <summary>
    /// Must have a subscriber before Run is called, because Run invokes it without a null check.
    /// </summary>
    public event Func<RouteState, Task>? SetRouteStateRequested;

    public MainSelectRouteByQrCodeInteractor(
        SqliteRepository rep,
        IAppDialogService dialogs,
        IBarcodeScanner barcodeScanner,
        SaveSelectedRouteRegionIdIfNew saveSelectedRouteRegionIdIfNew,
        IServerClient server,
        IUserDataStorage userData,
        IDevice device)
    {
        _rep = rep;
        _dialogs = dialogs;
        _barcodeScanner = barcodeScanner;
        _saveSelectedRouteRegionIdIfNew = saveSelectedRouteRegionIdIfNew;
        _server = server;
        _userData = userData;
        _device = device;
    }
    
    public async Task Run()
    {
        // A call made while the interactor reports busy returns at once, without scanning.
        if (IsBusy)
        {
            return;
        }

        try
        {
            // На Android, когда открывается QR сканер, закрывается наш диалог. Показываем диалог прогресса.
            if (_device.IsAndroidPlatform)
                await ShowBusy("Сканировение QR-кода маршрута");

            // Checked before scanning so the camera is not opened when no tariffs are stored; the
            // failure surfaces as TariffsNotFoundException.
            await CheckIfTariffsLoaded();

            var scannedRouteQr = await ScanRouteQr();

            var (parsedRouteQr, newRoute) = await ParseRouteQr(scannedRouteQr);

            var newState = new RouteState(newRoute, parsedRouteQr, null);

            await SetRouteStateRequested!(newState);

            // Runs only after the state handler has finished without throwing, so a failed
            // selection never saves its region.
            await _saveSelectedRouteRegionIdIfNew.Run(newRoute.RegionId);
        }
        catch (Exception e)
        {
            // Every failure ends here, including those raised by the event handlers, and none is
            // rethrown to the caller.
            await HandleException(e);
        }
        finally
        {
            // Runs on every path, so it closes both the Android progress dialog and the server
            // lookup's busy message.
            await HideBusy();
        }
    }

    private async Task CheckIfTariffsLoaded()
    {
        var tariffsFileVer = await _rep.KeyValues.GetTariffsVersion();
        // A version of -1 is treated as meaning that no tariffs file is stored.
        if (tariffsFileVer is -1)
        {
            throw new TariffsNotFoundException();
        }
    }

    private async Task<string> ScanRouteQr()
    {
        string? routeQr;
        try
        {
            routeQr = await _barcodeScanner.ScanQR();
        }
        catch (Exception e)
        {
            // Any scanner failure is wrapped so that HandleException shows the generic scanning
            // error.
            throw new QrCodeScanningException("QR-code scanning failed", e);
        }

        Log.Debug("QR-code: " + routeQr);
        // A null or empty result is flagged so that it is only logged and no dialog is shown.
        if (routeQr.IsNullOrEmpty()) throw new QrCodeScanningException(emptyQrCodeScanned: true);
        return routeQr;
    }

    private async Task<(RouteQr newQr, Route routeFromDb)> ParseRouteQr(string routeQr)
    {
        RouteQr newQr;
        Route routeFromDb;
        try
        {
            // Both the parse and the database lookup run inside the try, so a repository failure
            // is also reported to the user as route not found.
            newQr = await ParseQr(routeQr);
            routeFromDb = await _rep.Routes.Get(new RouteIdentity(newQr.CarrierId, newQr.RouteId));
        }
        catch (ServerQrCodeParsingFailedException)
        {
            // Rethrown unchanged so that the server-provided message reaches the user instead of
            // being wrapped as a generic parsing failure.
            throw; // Other catch block
        }
        catch (Exception e)
        {
            throw new QrCodeParsingFailedException("QR-code parsing failed", e);
        }

        // These checks sit outside the try, so their own exception types are not wrapped as
        // parsing failures.
        if (routeFromDb == null) throw new RouteNotFoundByScannedQrCodeException();
        // Zone routes are rejected, and the user sees the same route-not-found message.
        if (routeFromDb.Type == RouteTypes.Zone) throw new ZoneRouteUnsupportedException();

        return (newQr, routeFromDb);
    }

    private async Task<RouteQr> ParseQr(string routeQr)
    {
        // Codes with one of the recognised prefixes are resolved by the server; anything else is
        // parsed locally from its parameters.
        if (IsSbpQr(routeQr))
            return await ParseQrByServer(routeQr);
        else
            return ParseQrWithParams(routeQr);
    }

    private bool IsSbpQr(string routeQr)
    {
        return routeQr.StartsWith("https://qr.nspk.ru") || routeQr.StartsWith("https://qr.bilet.nspk.ru");
    }

    private async Task<RouteQr> ParseQrByServer(string routeQr)
    {
        // The request carries the verified phone number, the stored tariffs version and the
        // device's local time.
        var phoneNumber = await _userData.GetVerifiedPhoneNumber();
        var tariffsFileVer = await _rep.KeyValues.GetTariffsVersion();

        var request = new GetSbpLinkInfoRequest
        {
            Link = routeQr,
            PhoneNumber = phoneNumber,
            TariffsFileVersion = tariffsFileVer,
            DeviceTime = DateTimeOffset.Now
        };

        try
        {
            // Replaces the progress text; HideBusy in Run's finally closes the dialog.
            await ShowBusy("Поиск маршрута на сервере");
            var resp = await _server.GetSbpLinkInfo(request);
            var carrierId = resp.CarrierNeroId;
            // A sub-route id takes precedence: with SubRouteId 7 and RouteId 3 the QR resolves to
            // route 7; with SubRouteId null it resolves to 3.
            var routeId = resp.SubRouteId ?? resp.RouteId;
            var vehicleNumber = resp.VehicleNumber;
            // The vehicle type and licence plate are left null because the server response does not
            // provide them.
            return new RouteQr(carrierId, routeId, vehicleNumber);
        }
        catch (ResponseErrorException e)
        {
            // The server's error message is kept as the text shown to the user.
            throw new ServerQrCodeParsingFailedException(e.Message, e);
        }
        catch (Exception e)
        {
            // Any other failure is shown to the user as having no connection to the server.
            throw new ServerQrCodeParsingFailedException("Нет связи с сервером", e);
        }
    }

    private static RouteQr ParseQrWithParams(string routeQr)
    {
        var qrCodeParser = new QRCodeParser();
        return qrCodeParser.Parse(routeQr);
    }

    private async Task HandleException(Exception e)
    {
        switch (e)
        {
            case TariffsNotFoundException:
                if (ShowNoTariffsErrorRequested != null) await ShowNoTariffsErrorRequested();
                break;

            // Tested before the general scanning case, so empty scans are only logged and get no
            // dialog.
            case QrCodeScanningException { EmptyQrCodeScanned: true }:
                Log.Error("Empty qr-code scanned: ignored");
                break;

            case QrCodeScanningException exc:
                Log.Error(exc);
                await _dialogs.ShowError("Ошибка сканирования QR-кода");
                break;

            case QrCodeParsingFailedException:
                Log.Error(e);
                await _dialogs.ShowError("Маршрут не найден");
                break;

            case RouteNotFoundByScannedQrCodeException:
                Log.Error("Route not found by scanned qr-code");
                await _dialogs.ShowError("Маршрут не найден");
                break;
            
            case ZoneRouteUnsupportedException:
                Log.Error("Zone route unsupported!");
                await _dialogs.ShowError("Маршрут не найден");
                break;

            // The exception's message goes straight into the dialog, so it shows either the
            // server's text or the connection message set in ParseQrByServer.
            case ServerQrCodeParsingFailedException:
                Log.Error(e, "Server error");
                await _dialogs.ShowError(e.Message);
                break;

            // Unexpected errors, such as a failure inside the route-state handler or the region
            // saving, are only logged.
            default:
                Log.Error(e, "Ошибка выбора маршрута по qr-коду");
                break;
        }
    }

    private static readonly NLog.ILogger Log = Logs.Get<MainSelectRouteByQrCodeInteractor>();

    private class TariffsNotFoundException : Exception
    {
    }
    
    private class QrCodeScanningException : Exception
    {
        public bool EmptyQrCodeScanned { get; }

        public QrCodeScanningException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used only for empty scans; this exception keeps the default message.
        /// </summary>
        public QrCodeScanningException(bool emptyQrCodeScanned)
        {
            EmptyQrCodeScanned = emptyQrCodeScanned;
        }
    }
    
    private class QrCodeParsingFailedException : Exception
    {
        public QrCodeParsingFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    private class ServerQrCodeParsingFailedException : Exception
    {
        public ServerQrCodeParsingFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    private class RouteNotFoundByScannedQrCodeException : Exception
    {
    }
    
    private class ZoneRouteUnsupportedException : Exception
    {
    }
}
