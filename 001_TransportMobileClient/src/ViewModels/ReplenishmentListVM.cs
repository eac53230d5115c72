/*
 * Shows the wallet balance and the replenishment history grouped by date. Initialize loads both
 * once with isFirstTime true, then shows loading, empty or error text. It then starts a 15-second
 * timer that reloads with isFirstTime false. Destroy stops the timer and publishes
 * BalanceUpdateRequired so that other screens refresh the balance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class ReplenishmentListVM : ViewModelBase, IInitialize, IDestructible
    {
        private static readonly ILogger Log = Logs.Get<ReplenishmentListVM>();
        
        private readonly ILoadReplenishmentGroupsInteractor _loadReplenishmentGroupsInteractor;
        private readonly IUserDataStorage _userData;
        private readonly IMyTimer _timer;
        
        private decimal _balance;
        private bool _isInfoVisible;
        private string _info;
        private List<ReplenishmentGroup> _groups = new List<ReplenishmentGroup>();

        public ReplenishmentListVM(CommonServices commonServices, ILoadReplenishmentGroupsInteractor loadReplenishmentGroupsInteractor,
            IUserDataStorage userData, IMyTimerFactory timerFactory) : base(commonServices)
        {
            _loadReplenishmentGroupsInteractor = loadReplenishmentGroupsInteractor;
            _userData = userData;
            // The timer is built with InUi around RefreshTimerCallback and only starts when
            // Initialize calls ExecuteEvery.
            _timer = timerFactory.InUi(RefreshTimerCallback);
        }

        /// <summary>
        /// Disposes the timer first, and then asks for a balance update on leaving the page.
        /// </summary>
        public void Destroy()
        {
            try
            {
                _timer.Dispose();
                Events.Publish<BalanceUpdateRequired>();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка деинициализации");
            }
        }

        /// <summary>
        /// The timer is started after the try block, so periodic refreshes also run when the first
        /// load has failed. A later refresh can then update Groups while the error text stays
        /// visible.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            try
            {
                Info = $"Загрузка истории пополнений.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;
                
                await UpdateBalanceAndGroups(true);
                if (Groups.Count == 0)
                {
                    Info = $"Пополнения отсутствуют";
                }
                // The info text stays visible only when there are no groups, so "no
                // replenishments" is shown for an empty history.
                IsInfoVisible = Groups.Count == 0;
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка загрузки истории пополнений");
                Info = $"Не удалось загрузить историю пополнений: проверьте Интернет соединение";
            }
            
            // Refreshes every 15 seconds, the first time at once (zero first delay).
            _timer.ExecuteEvery(TimeSpan.FromSeconds(15), TimeSpan.Zero);
        }
        
        /// <summary>
        /// Errors are only logged, so a failed refresh keeps the last shown data and the timer
        /// keeps running.
        /// </summary>
        private async void RefreshTimerCallback()
        {
            try
            {
                await UpdateBalanceAndGroups(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка обновления истории пополнений");
            }
        }
        
        private async Task UpdateBalanceAndGroups(bool isFirstTime)
        {
            // The verified phone number is fetched before the balance. If either call throws,
            // Groups is not reloaded on that pass.
            Balance = await _userData.GetWalletBalance(await _userData.GetVerifiedPhoneNumber());
            // The flag is passed on to the interactor, so only the first load gets true.
            Groups = await _loadReplenishmentGroupsInteractor.Run(isFirstTime);
        }

        public decimal Balance
        {
            get => _balance;
            private set => SetProperty(ref _balance, value);
        }

        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }

        public string Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }

        public List<ReplenishmentGroup> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }
    }
}
