/*
 * Starts manual route selection. If the stored tariffs version is below 14, it raises
 * ShowNoTariffsErrorRequested instead; otherwise it shows an explanatory info dialog and then
 * opens the manual route list.
 */
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main;

/// <summary>
/// Выбор нового ручного маршрута.
/// </summary>
public class MainSelectRouteManuallyInteractor : InteractorBase
{
    private readonly SqliteRepository _rep;
    private readonly IAppDialogService _dialogs;
    private readonly INavigationService _navigation;

    public event Func<Task>? ShowNoTariffsErrorRequested;

    public MainSelectRouteManuallyInteractor(
        SqliteRepository rep,
        IAppDialogService dialogs,
        INavigationService navigation)
    {
        _rep = rep;
        _dialogs = dialogs;
        _navigation = navigation;
    }
    public async Task Run()
    {
        if (IsBusy)
        {
            return;
        }

        try
        {
            // Set directly here and cleared in finally, including on the early return; exceptions
            // are not caught and propagate to the caller.
            IsBusy = true;

            // A missing tariffs file, reported as version -1, also falls below 14.
            if (await _rep.KeyValues.GetTariffsVersion() < 14)
            {
                if (ShowNoTariffsErrorRequested != null) await ShowNoTariffsErrorRequested.Invoke();
                return;
            }

            await _dialogs.ShowInfo("Вы можете выбрать маршрут из списка в ручном режиме, если не читается (поврежден) QR-код в салоне. Убедитесь, что перевозчик принимает оплату Ваш Билет.");
            await _navigation.ShowRouteManualSelection();
        }
        finally
        {
            IsBusy = false;
        }
    }
}
