/*
 * Drives a screen that lists passes for purchase, filtered by a selected region, next to a balance
 * view model that shares this view model's Busy state. Initialize loads the balance, then the
 * regions with the selected region, then the full pass list. Each row gets BuyPass as its purchase
 * callback. Update wraps each load, showing a loading message and then an empty-list or error
 * message. Changing SelectedRegion refilters the cached list and reloads the balance for that
 * region. Balance and ticket events refresh the balance until Destroy removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels.Main;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Data handed to the confirmation dialog in BuyPass, copied from the chosen row.
    /// </summary>
    public record PassForBuyingConfirmationArgs(string Name, decimal Price, string Routes, bool IsDirectPayment);

    /// <summary>
    /// One purchasable pass. OnBuyPass is the view model's BuyPass, passed in through the load
    /// interactor, so a row's command calls back into the view model with that row.
    /// </summary>
    public record PassForBuyingRow(
        Pass Source,
        string Description,
        string Region,
        string Routes,
        decimal Price,
        int RegionId,
        string Name,
        Func<PassForBuyingRow, Task> OnBuyPass,
        bool IsByDate,
        DateTimeOffset StartDate,
        DateTimeOffset? EndDate,
        string ExtendedDescription,
        bool IsDirectPayment
    )
    {
        public bool IsExtendedDescriptionVisible => ExtendedDescription.IsNotNullNorEmpty();

        /// <summary>
        /// Each read of this property creates a new command, and running it passes this row to
        /// OnBuyPass.
        /// </summary>
        public ICommand BuyPassCmd => new DelegateCommandAsync(BuyPassImpl);

        private async Task BuyPassImpl() =>
            await OnBuyPass(this);
    }

    public class PassesForBuyingVM : ViewModelBase, IInitialize, IDestructible
    {
        private static readonly ILogger Log = Logs.Get<PassesForBuyingVM>();
        private readonly IUserDataStorage _userData;
        private readonly ILoadPassesForBuyingInteractor _loadPassesInteractor;
        private readonly LoadRegionsInteractor _loadRegionsInteractor;
        private readonly IMainBuyPassInteractor _buyPassInteractor;
        private readonly IGetActivePassWithOverlappingDatesInteractor _getActivePassWithOverlappingDatesInteractor;
        private readonly SubscriptionList _subscriptions;

        public PassesForBuyingVM(
            CommonServices commonServices,
            MainBalanceVM balanceVM,
            IUserDataStorage userData,
            ILoadPassesForBuyingInteractor loadPassesInteractor,
            LoadRegionsInteractor loadRegionsInteractor,
            IMainBuyPassInteractor buyPassInteractor,
            IGetActivePassWithOverlappingDatesInteractor getActivePassWithOverlappingDatesInteractor
        ) : base(commonServices)
        {
            BalanceVM = balanceVM;
            // Both BalanceVM and the buy interactor receive this view model's Busy, so their work
            // shows in the same busy state as this screen.
            BalanceVM.SetParentBusyVM(Busy);

            _userData = userData;
            _loadPassesInteractor = loadPassesInteractor;
            _loadRegionsInteractor = loadRegionsInteractor;
            _buyPassInteractor = buyPassInteractor;
            _buyPassInteractor.SetBusyVM(Busy);
            _getActivePassWithOverlappingDatesInteractor = getActivePassWithOverlappingDatesInteractor;

            // The subscriptions are kept in one list so that Destroy can remove them all together.
            _subscriptions = SubscriptionList.New(
                Events.SubscribeUI<BalanceUpdatedEvent>(OnBalanceUpdated),
                Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                Events.SubscribeUI<TicketCancelledEvent>(OnTicketCancelled)
            );
        }

        public MainBalanceVM BalanceVM { get; }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        /// <summary>
        /// On first entry SelectedRegion is still null, so this balance load asks for region 0.
        /// LoadRegions then sets a region, which triggers OnSelectedRegionChanged and another
        /// balance load for that region. Exceptions from these steps are caught inside Update,
        /// because nothing can await this async void method.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            await Update(
                async () =>
                {
                    // При обновлении сервисов баланс не обновляется с сервера, а загружается из памяти.
                    // Последние данные с сервера о балансе сохраняются в памяти когда приходит событие UpdatedBalance.
                    // Но в некоторых случаях баланс может отличаться от последних данных с сервера (например когда удаляется билет).
                    // Можно обновить баланс с сервера, но это каждый раз при входе на вкладку. Лишний отжор трафика.
                    // Так что я решил загружать с сервера только первый раз и когда меняется регион.
                    await UpdateBalance();

                    await LoadRegions();
                    await LoadPasses();
                }
            );
        }

        /// <summary>
        /// The tuple assignment goes through both property setters, so setting SelectedRegion here
        /// also runs its change callback.
        /// </summary>
        private async Task LoadRegions()
        {
            (Regions, SelectedRegion) = await _loadRegionsInteractor.Run();
        }

        /// <summary>
        /// The unfiltered list is kept so that a region change can refilter it without loading
        /// passes again.
        /// </summary>
        private async Task LoadPasses()
        {
            _passesWithoutFilter = await _loadPassesInteractor.Run(BuyPass);
            FilterPassesBySelectedRegion();
        }

        private List<PassForBuyingRow> _passesWithoutFilter = new();

        /// <summary>
        /// Errors from loadAction are caught here, and only Info is changed. IsInfoVisible keeps
        /// the true set above, so the error text stays shown.
        /// </summary>
        private async Task Update(Func<Task> loadAction)
        {
            try
            {
                Info = "Загрузка проездных.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;

                await loadAction();

                // For example, a selected region with no matching rows leaves Passes empty and
                // shows the message for the selected region. With no region selected, the general
                // message is shown instead.
                if (Passes.Count == 0)
                {
                    Info =
                        SelectedRegion == null
                            ? "Нет доступных проездных"
                            : "Нет доступных проездных для выбранного региона";
                }

                IsInfoVisible = Passes.Count == 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка загрузки проездных");
                Info = "Ошибка загрузки проездных";
            }
        }

        /// <summary>
        /// With no region, Passes is the cached list itself. Otherwise Passes is a new list holding
        /// only rows whose RegionId equals the selected region's Id.
        /// </summary>
        private void FilterPassesBySelectedRegion()
        {
            Passes = SelectedRegion == null
                ? _passesWithoutFilter
                : _passesWithoutFilter.Where(x => x.RegionId == SelectedRegion.Id).ToList();
        }

        /// <summary>
        /// These async void handlers catch their own exceptions, since no caller awaits them to
        /// observe a failure.
        /// </summary>
        private async void OnBalanceUpdated(BalanceUpdatedEvent ev)
        {
            try
            {
                await UpdateBalance();
                Log.Debug($"Рассчитанный баланс после обновления баланса от сервера: {BalanceVM.Balance}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки события обновления баланса");
            }
        }

        private async void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                await UpdateBalance();
                Log.Debug($"Рассчитанный баланс после подтверждения билета: {BalanceVM.Balance}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Ошибка обработки события подтверждения билета: {ev.TicketId}");
            }
        }

        private async void OnTicketCancelled(TicketCancelledEvent ev)
        {
            try
            {
                await UpdateBalance();
                Log.Debug($"Рассчитанный баланс после отмены билета: {BalanceVM.Balance}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Ошибка обработки события отмены билета");
            }
        }

        /// <summary>
        /// The balance is requested for the verified phone and the selected region's Id, or 0 when
        /// no region is selected.
        /// </summary>
        private async Task UpdateBalance()
        {
            var phone = await _userData.GetVerifiedPhoneNumber();
            await BalanceVM.Update(phone, false, 0, SelectedRegion?.Id ?? 0);
        }


        public ICommand ChooseRegionCmd => new DelegateCommandAsync(ChooseRegion);

        /// <summary>
        /// A null result, when the dialog is cancelled, keeps the current region. A choice goes
        /// through the setter and triggers the refilter and balance reload.
        /// </summary>
        private async Task ChooseRegion()
        {
            RegionVM? selectedRegion = await Dialogs.ShowRegionSelection(Regions, canCancel: true);
            if (selectedRegion != null)
            {
                SelectedRegion = selectedRegion;
            }
        }


        private bool _isInfoVisible;

        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }

        private string _info;

        public string Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }

        private List<PassForBuyingRow> _passes = new();

        public List<PassForBuyingRow> Passes
        {
            get => _passes;
            private set => SetProperty(ref _passes, value);
        }

        private List<RegionVM> _regions = new();

        public List<RegionVM> Regions
        {
            get => _regions;
            private set => SetProperty(ref _regions, value);
        }

        private RegionVM? _selectedRegion;

        public RegionVM? SelectedRegion
        {
            get => _selectedRegion;
            set => SetProperty(ref _selectedRegion, value, OnSelectedRegionChanged);
        }

        /// <summary>
        /// The work runs inside Update, so the loading text appears and the empty-list message is
        /// worked out again for the new region.
        /// </summary>
        private async void OnSelectedRegionChanged()
        {
            await Update(
                async () =>
                {
                    FilterPassesBySelectedRegion();
                    await UpdateBalance();
                }
            );
        }

        private async Task BuyPass(PassForBuyingRow row)
        {
            // Low funds block the purchase only for passes that are not direct payment. For
            // example, price 500 with balance 300 and IsDirectPayment false shows the info dialog
            // and stops. With IsDirectPayment true, the purchase goes on.
            if (row.Price > BalanceVM.Balance && row.IsDirectPayment == false)
            {
                Log.Debug(
                    $"Недостаточно средств для покупки проездного: id={row.Source.Id} price={row.Price} balance={BalanceVM.Balance} isDirectPayment={row.IsDirectPayment}");
                await Dialogs.ShowInfo("Недостаточно средств для покупки проездного.");
                return;
            }

            // This looks for an already active pass whose dates overlap the row's StartDate and
            // its EndDate, which may be null.
            var overlappingPass = await _getActivePassWithOverlappingDatesInteractor.Run(
                rowStartDate: row.StartDate,
                rowEndDate: row.EndDate
            );

            if (overlappingPass != null)
            {
                bool result = await Dialogs.AskYesNo(
                    $"У Вас уже есть проездной, действующий с {overlappingPass.DateAdded:dd.MM.yyyy} по {overlappingPass.EndDateTime:dd.MM.yyyy} " +
                    $"Вы действительно хотите приобрести еще один?"
                );
                // If the user declines, the purchase stops before anything is bought.
                if (result == false)
                {
                    return;
                }
            }

            // The separate confirmation runs only when the overlap question was not asked, so the
            // user confirms once. It is shown only for by-date passes or passes with delayed
            // activation. Other passes go straight to purchase.
            if (overlappingPass == null && (row.IsByDate || row.Source.IsDelayedActivation))
            {
                if (
                    await Dialogs.ShowPassBuyingConfirmation(
                        new PassForBuyingConfirmationArgs(
                            Name: row.Name,
                            Price: row.Price,
                            Routes: row.Routes,
                            IsDirectPayment: row.IsDirectPayment
                        )
                    )
                        == false)
                {
                    return;
                }
            }

            // The purchase goes to the interactor with the row's pass, start date and region. The
            // first argument is null.
            await _buyPassInteractor.Run(
                null,
                row.Source,
                TicketVmActionOnConfirmation.ActivePasses,
                row.StartDate,
                row.RegionId
            );
        }
    }
}
