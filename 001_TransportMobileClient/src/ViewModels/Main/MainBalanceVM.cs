using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels;
using TransportMobileClient.ViewModels.Main;

namespace TransportMobileClient.ViewModels.Main
{
	/// <summary>
	/// Управляет отображением баланса в шапке главного меню на синем фоне
	/// </summary>
	public class MainBalanceVM : ViewModelBase
	{
		private decimal _balance;
		private bool _canBuyTicket;
		//Значения свойств по умолчанию не дают отображать эти контролы, пока не пересчитася видимость и активность
		private bool _isBalanceVisible;
		private bool _isSbpSubscriptionVisible;
		private bool _isSbpSubscriptionEnabled;
		
		//Интеракторы
		private readonly IUserDataStorage _userData;
		private readonly MainBalanceDepositInteractor _depositInteractor;
		private readonly ISendSbpSubscriptionToServerInteractor _sendSbpSubscriptionToServerInteractor;
		
		private readonly SqliteRepository _rep;

		
		public MainBalanceVM(CommonServices commonServices,
			IUserDataStorage userData,
			MainBalanceDepositInteractor depositInteractor,
			ISendSbpSubscriptionToServerInteractor sendSbpSubscriptionToServerInteractor,
			SqliteRepository rep) : base(commonServices)
		{
			_userData = userData;
			_depositInteractor = depositInteractor;
			_sendSbpSubscriptionToServerInteractor = sendSbpSubscriptionToServerInteractor;
			_rep = rep;
		}

		
		/// <summary>
		/// Устанавливает BusyVM parent и делает его доступным для интеракторов
		/// </summary>
		public void SetParentBusyVM(BusyVM busy)
		{
			Busy = busy;
			_depositInteractor.SetBusyVM(busy);
			_sendSbpSubscriptionToServerInteractor.SetBusyVM(busy);
		}


		/// <summary>
		/// Обновляет Balance, CanBuyTicket, IsBalanceVisible и IsSbpSubscriptionVisible
		/// customRegionId - Идентификатор региона из купона на скидку.
		/// Если customRegionId больше нуля, то он переопределяет id региона
		/// из настроек для проверки наличия перевозчика с кошельком.
		/// </summary>
		public async Task Update(
			String phoneNumber,
			Boolean isRouteSelected,
			Decimal amount,
			Int32 customRegionId)
		{
			Int32 regionId = customRegionId > 0
				? customRegionId
				: await _userData.GetRegionId();

			// When the selected route is paid through SBP, the wallet balance is hidden even if
			// the region has an e-wallet carrier. Otherwise visibility depends only on the carrier
			// check.
			IsBalanceVisible = isRouteSelected && State.MainVM.Route.PayBySbp
				? false
				: await _rep.Routes.HasEwalletCarrier(regionId);

			// The SBP toggle and the balance are never both visible. The toggle also needs a
			// selected route.
			IsSbpSubscriptionVisible = !IsBalanceVisible && isRouteSelected;

			Balance = await _userData.GetWalletBalance(phoneNumber);
			UpdateCanBuyTicket(isRouteSelected, amount);
		}


		/// <summary>
		/// Обновляет только доступность кнопки покупки проездного
		/// </summary>
		public void UpdateCanBuyTicket(Boolean isRouteSelected, Decimal amount)
		{
			// With no route selected, buying stays enabled whatever the balance is. With a route,
			// the balance must cover the amount, for example 50 >= 50 is enabled and 49.99 is not.
			CanBuyTicket =
				(Balance >= amount) ||
				!isRouteSelected;
		}


		/// <summary>
		/// Пересчитывает значение IsSbpSubscriptionEnabled, исходя из текущего выбранного
		/// в выпадающем списке маршрута.
		/// </summary>
		public async Task UpdateSbpSubscription()
		{
			// With no route there is no carrier to look up, so the current toggle value is left as
			// it is.
			if (State.MainVM.Route == null)
				return;
			
			var phoneNumber = await _userData.GetVerifiedPhoneNumber();
			bool hasSubscription = await _rep.ActiveSbpSubscriptions.HasSubscription(phoneNumber, State.MainVM.Route.CarrierId);
			// This value comes from local storage. It updates the toggle without sending it back
			// to the server.
			SetSbpSubscriptionEnabledNoServerNotification(hasSubscription);
		}


		#region Properties

		public bool CanBuyTicket
		{
			get => _canBuyTicket;
			private set => SetProperty(ref _canBuyTicket, value);
		}

		public decimal Balance
		{
			get => _balance;
			private set => SetProperty(ref _balance, value);
		}

		
		/// <summary>
		/// Показывает, есть ли в текущем регионе перевозчики с кошельком.
		/// </summary>
		public bool IsBalanceVisible
		{
			get => _isBalanceVisible;
			private set => SetProperty(ref _isBalanceVisible, value);
		}

		
		/// <summary>
		/// Показывает, должна ли отображаться SBP подписка
		/// </summary>
		public bool IsSbpSubscriptionVisible
		{
			get => _isSbpSubscriptionVisible;
			private set => SetProperty(ref _isSbpSubscriptionVisible, value);
		}

		
		/// <summary>
		/// При изменении, отсылает данные на сервер и в случае успешного ответа, обновляет
		/// _isSbpSubscriptionEnabled на сохраняемоую значение.
		/// </summary>
		public bool IsSbpSubscriptionEnabled
		{
			get => _isSbpSubscriptionEnabled;
			// The backing field does not change here. It changes only after the server confirms,
			// so a read right after a set still returns the old value. The switch's two-way binding
			// hands back every value raised here, so only a change reaches the server.
			set
			{
				if (value != _isSbpSubscriptionEnabled)
					SetSbpSubscriptionEnabledWithServerNotification(value);
			}
		}

		
		#endregion


		/// <summary>
		/// This is async void because it is started from a property setter. Exceptions from Invoke
		/// are not awaited by the caller. Route is assumed to be non-null when the toggle is used.
		/// </summary>
		private async void SetSbpSubscriptionEnabledWithServerNotification(bool newValue)
		{
			bool syncSuccess = await _sendSbpSubscriptionToServerInteractor.Invoke(
				newValue,
				State.MainVM.Route.CarrierId);
			
			if (syncSuccess)
			{
				Log.Debug($"Синхронизация СБП-подписки успешно. " +
					$"Задаем новое значение IsSbpSubscriptionEnabled: {newValue}");
				SetSbpSubscriptionEnabledNoServerNotification(newValue);
			}
			else
			{
				// Если синхронизация с сервером сорвалась, откатываем старое значение переключателя, оно оставалость в UI.
				Log.Debug($"Синхронизация СБП-подписки провалилась. " +
					$"Не меняем значение IsSbpSubscriptionEnabled: {IsSbpSubscriptionEnabled}");
				// The field was never changed, but the UI switch has already flipped. Raising the
				// notification makes bound views re-read and show the old value again.
				RaisePropertyChanged(nameof(IsSbpSubscriptionEnabled));
			}
		}


		private void SetSbpSubscriptionEnabledNoServerNotification(bool newValue)
		{
			SetProperty(ref _isSbpSubscriptionEnabled, newValue, nameof(IsSbpSubscriptionEnabled));
		}


		#region Commands
		
		/// <summary>
		/// A new command instance is created on every get.
		/// </summary>
		public ICommand ShowReplenishmentsCmd => new DelegateCommandAsync(ShowReplenishments);


		/// <summary>
		/// Показывает журнал пополнений
		/// </summary>
		private Task ShowReplenishments() => Busy.Run(() => Navigation.ShowReplenishments(false),
			(ex) => Log.Error(ex, "Ошибка открытия экрана истории пополнений"));
		
		
		public ICommand DepositCmd => new DelegateCommandAsync(Deposit);


		/// <summary>
		/// Показывает диалог ввода суммы пополнения счета
		/// </summary>
		private Task Deposit() => _depositInteractor.Invoke();
	
		
		#endregion


		private static readonly ILogger Log = Logs.Get<MainBalanceVM>();
	}
}
