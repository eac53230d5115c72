/*
 * Backs the settings screen. Initialization fills the region list from route data, the bank list,
 * the auto top-up flag and whether active SBP subscriptions exist, preselecting the stored
 * choices. Edits stay in properties until Save writes region, bank and flag in that order, calling
 * the server only for a changed flag, and then navigates back. A separate command cancels all SBP
 * subscriptions on the server. An event subscription made in the constructor keeps the cancel
 * command's state current and is removed in Destroy.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Prism.Navigation;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Events;
using TransportMobileClient.Services.BankList;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class SettingsVM : ViewModelBase, IInitializeAsync, IDestructible
    {
        public SettingsVM(
            CommonServices commonServices,
            IUserDataStorage userData,
            SqliteRepository rep,
            ISetAutoReplenishmentInteractor setAutoReplenishmentInteractor,
            IServerClient server,
            IBankListLoader bankListLoader)
            : base(commonServices)
        {
            _userData = userData;
            _rep = rep;
            _setAutoReplenishmentInteractor = setAutoReplenishmentInteractor;
            _server = server;
            _bankListLoader = bankListLoader;
            // The handler stays attached for the life of the view model; Destroy must run to
            // detach it.
            _subscriptions = SubscriptionList.New(
                Events.SubscribeUI<ActiveSbpSubscriptionsUpdated>(OnActiveSbpSubscriptionsUpdated)
            );
        }

        /// <summary>
        /// The steps run in sequence. The first failure is logged and skips the remaining steps,
        /// which leaves their properties at their defaults.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await InitRegions();
                await InitBanks();
                await InitAutoReplenishmentFlag();
                await UpdateCancelSbpSubscriptionsEnabled();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка инициализации экрана настроек");
            }
        }

        private async Task InitRegions()
        {
            var regionIds = await _rep.Routes.GetRegionIds();
            Regions = regionIds
                .Select(id => new RegionVM(id, RegionMap.GetNameById(id)))
                .ToList();
            // Only a stored id above zero preselects a region; a stored id that is not in the list
            // leaves the selection null and logs a warning.
            if (await _userData.GetRegionId() is var regionId and > 0)
            {
                SelectedRegion = Regions.FirstOrDefault(x => x.Id == regionId);
                if (SelectedRegion == null)
                    Log.Warn($"Сохраненный ранее регион не найден среди всех доступных: RegionId={regionId}");
            }
        }

        private async Task InitBanks()
        {
            Banks = await _bankListLoader.Load();
            // A null or empty stored schema leaves no bank preselected.
            if (await _userData.GetPreferredBankSchema() is var schema && schema.IsNotNullNorEmpty())
            {
                SelectedBank = Banks.FirstOrDefault(x => x.Schema == schema);
                if (SelectedBank == null)
                    Log.Warn("Сохраненный ранее предпочтительный банк не найден среди всех доступных: Schema=" + schema);
            }
        }

        private async Task InitAutoReplenishmentFlag()
        {
            var isEnabled = await _userData.IsAutoReplenishmentEnabled();
            IsAutoReplenishmentVisible = isEnabled.HasValue; // Есть ненулевое значение флага, значит он уже задан для текущей карты
            // A null flag reads as false, and the switch stays hidden.
            IsAutoReplenishmentEnabled = isEnabled.GetValueOrDefault();
        }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        /// <summary>
        /// The payload is not used; any event just recounts the subscriptions. Errors are caught
        /// here because nothing awaits an async void handler.
        /// </summary>
        private async void OnActiveSbpSubscriptionsUpdated(object dummy)
        {
            try
            {
                Log.Debug($"{nameof(OnActiveSbpSubscriptionsUpdated)}()");
                await UpdateCancelSbpSubscriptionsEnabled();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки события обновления активного билета из дб-кеша");
            }
        }

        private async Task UpdateCancelSbpSubscriptionsEnabled()
        {
            var repo = _rep.ActiveSbpSubscriptions;
            // Counts the stored active SBP subscriptions for the verified phone number; one or
            // more enables the cancel command.
            var count = await repo.Count((await _userData.GetVerifiedPhoneNumber()));
            IsCancelSbpSubscriptionsEnabled = count > 0;
        }

        public List<RegionVM> Regions
        {
            get => _regions;
            private set => SetProperty(ref _regions, value);
        }
        private List<RegionVM> _regions;

        public RegionVM SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                // Assignments made while an error or info dialog is open are dropped.
                if (!_suspendSetters) SetProperty(ref _selectedRegion, value);
            }
        }
        private RegionVM _selectedRegion;

        public ICommand ChooseRegionCmd => new DelegateCommandAsync(ChooseRegion);
        private async Task ChooseRegion()
        {
            // A null result, from the dialog closing without a choice, keeps the current region.
            var region = await Dialogs.ShowRegionSelection(Regions, canCancel: true);
            if (region != null) SelectedRegion = region;
        }

        public List<BankVM> Banks
        {
            get => _banks;
            private set => SetProperty(ref _banks, value);
        }
        private List<BankVM> _banks;

        public BankVM SelectedBank
        {
            get => _selectedBank;
            set
            {
                if (!_suspendSetters) SetProperty(ref _selectedBank, value);
            }
        }
        private BankVM _selectedBank;

        public ICommand ChooseBankCmd => new DelegateCommandAsync(ChooseBank);
        private async Task ChooseBank()
        {
            var bank = await Dialogs.ShowBankSelection(Banks);
            if (bank != null) SelectedBank = bank;
        }

        public bool IsAutoReplenishmentVisible
        {
            get => _isAutoReplenishmentVisible;
            private set => SetProperty(ref _isAutoReplenishmentVisible, value);
        }
        private bool _isAutoReplenishmentVisible;

        public bool IsAutoReplenishmentEnabled
        {
            get => _isAutoReplenishmentEnabled;
            set
            {
                if (!_suspendSetters) SetProperty(ref _isAutoReplenishmentEnabled, value);
            }
        }
        private bool _isAutoReplenishmentEnabled;

        public bool IsCancelSbpSubscriptionsEnabled
        {
            get => _isCancelSbpSubscriptionsEnabled;
            private set => SetProperty(ref _isCancelSbpSubscriptionsEnabled, value);
        }
        private bool _isCancelSbpSubscriptionsEnabled;
        public ICommand CancelSbpSubscriptionsCmd
        {
            // ObservesCanExecute re-queries can-execute whenever IsCancelSbpSubscriptionsEnabled
            // raises a change, so the command follows the subscription count.
            get => new DelegateCommandAsync(OnCancelSbpSubscriptions).ObservesCanExecute(() => IsCancelSbpSubscriptionsEnabled);
        }
        private async Task OnCancelSbpSubscriptions()
        {
            // A second tap while the busy indicator is shown is ignored.
            if (IsBusy) return;
            try
            {
                await ShowBusy("Отмена подписок СБП");
                // With CancellationToken.None, this request cannot be cancelled from here.
                await _server.UnsubscribeDirectPaymentFromAllCarriers(new StandartRequest
                {
                    PhoneNumber = (await _userData.GetVerifiedPhoneNumber()),
                    TariffsFileVersion = await _rep.KeyValues.GetTariffsVersion(),
                    DeviceTime = DeviceTime.Now(),
                }, CancellationToken.None);
                // The busy indicator is hidden before the result dialog opens.
                await HideBusy();
                await ShowInfo("Подписки СБП успешно отменены");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка отмены подписок СБП");
                await HideBusy();
                await ShowError("Ошибка отмены подписок СБП");
            }
        }

        public ICommand SaveCmd => new DelegateCommandAsync(OnSave);
        /// <summary>
        /// Back navigation happens only after all saves succeed. On failure the screen stays open
        /// and shows either the SaveException text or a generic message.
        /// </summary>
        private async Task OnSave()
        {
            if (IsBusy) return;
            try
            {
                await ShowBusy("Сохранение настроек...");
                await Save();
                await Navigation.GoBackAsync();
                await HideBusy();
            }
            catch (Exception ex)
            {
                string msg = ex is SaveException ? ex.Message : "Ошибка сохранения настроек";
                Log.Error(ex, msg);
                await HideBusy();
                await ShowError(msg);
            }
        }

        /// <summary>
        /// A failure stops the later saves, but saves already done are kept.
        /// </summary>
        private async Task Save()
        {
            await SaveRegionId();
            await SaveBankSchema();
            await SaveAutoReplenishmentFlag();
        }

        private async Task SaveRegionId()
        {
            // A null selection makes the lifted comparison false, so nothing is saved; an id of 0
            // or below is skipped too.
            if (SelectedRegion?.Id > 0)
                await _userData.SaveRegionId(SelectedRegion.Id);
        }
        
        private async Task SaveBankSchema()
        {
            // Comparing with true turns a null bank into false.
            if (SelectedBank?.Schema.IsNotNullNorEmpty() == true)
                await _userData.SavePreferredBankSchema(SelectedBank.Schema);
        }

        private async Task SaveAutoReplenishmentFlag()
        {
            // A hidden switch means no flag is stored for the current card, so nothing is sent.
            if (!IsAutoReplenishmentVisible)
                return;
            var savedFlag = (await _userData.IsAutoReplenishmentEnabled()).GetValueOrDefault();
            // The server is called only when the switch differs from the stored value; on success
            // the interactor stores the new value itself.
            if (IsAutoReplenishmentEnabled != savedFlag)
            {
                try
                {
                    await _setAutoReplenishmentInteractor.Run(IsAutoReplenishmentEnabled);
                }
                catch (Exception)
                {
                    IsAutoReplenishmentEnabled = savedFlag; // NOTE: откат значения настройки в случае невозможности сохранить
                    throw;
                }
            }
        }

        private async Task ShowError(string msg)
        {
            // The flag is set only while the dialog is open, blocking the three guarded setters.
            _suspendSetters = true;
            await Dialogs.ShowError(msg);
            _suspendSetters = false;
        }

        private async Task ShowInfo(string msg)
        {
            _suspendSetters = true;
            await Dialogs.ShowInfo(msg);
            _suspendSetters = false;
        }

        private static readonly ILogger Log = Logs.Get<SettingsVM>();
        private readonly IUserDataStorage _userData;
        private readonly SqliteRepository _rep;
        private readonly ISetAutoReplenishmentInteractor _setAutoReplenishmentInteractor;
        private readonly IServerClient _server;
        private readonly IBankListLoader _bankListLoader;
        private readonly SubscriptionList _subscriptions;
        // NOTE: иначе событие изменения значения свойства вызывается при перезагрузке свойства при нажатии Отмена на экране регионов
        private bool _suspendSetters;
    }
}
