/*
 * Opens the balance top-up screen from the main menu, first making sure a region code and its bank
 * card commission are stored in user settings. Invoke reads both values and takes one of three
 * paths. With no region, it loads the server's region list and asks the user to pick one. With a
 * region but no commission, it looks that region up in the list and asks the user only if the
 * region is absent. The chosen region's code and commission are saved before navigating, so the
 * next Invoke can open the screen without a server call.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
	/// <summary>
	/// Логика кнопки "пополнить" на экране главного меню
	/// </summary>
	public class MainBalanceDepositInteractor : InteractorBase
	{
		private readonly SqliteRepository _rep;
		private readonly Prism.Navigation.INavigationService _navigation;
		private readonly IUserDataStorage _userData;
		private readonly IAppDialogService _dialogs;
		private readonly IServerClient _server;


		public MainBalanceDepositInteractor(
			SqliteRepository rep,
			Prism.Navigation.INavigationService navigation,
			IUserDataStorage userData,
			IAppDialogService dialogs,
			IServerClient server)
		{
			_rep = rep;
			_navigation = navigation;
			_userData = userData;
			_dialogs = dialogs;
			_server = server;
		}


		public async Task Invoke()
		{
			// While the interactor is busy this returns at once, so a second tap during a region
			// load or navigation is ignored.
			if (IsBusy)
				return;

			try
			{
				Int32 regionId = await _userData.GetRegionId();
				Decimal? bankCommission = await _userData.GetBankCommission();

				// A region id of zero or below counts as not chosen. The stored commission is then
				// ignored, because it is taken from the region the user picks.
				if (regionId <= 0)
				{
					await ChooseRegionAndShowDeposit();
					return;
				}

				// The region is known but the commission is missing, so the commission is read
				// from the server's record for that region instead of asking the user.
				if (!bankCommission.HasValue)
				{
					await GetBankCommissionFromServerAndShowDeposit(regionId);
					return;
				}

				await ShowDeposit(regionId, bankCommission.Value);
			}
			catch (ResponseErrorException e)
			{
				Log.Error(e, "Ошибка открытия диалога пополнения");
				await _dialogs.ShowError(e.ErrorDescription);
			}
			catch (Exception e)
			{
				Log.Error(e, "Ошибка открытия диалога пополнения");
				await _dialogs.ShowError("Нет связи с сервером");
			}
		}


		private async Task ChooseRegionAndShowDeposit()
		{
			RegionDTO[] regions = await LoadRegionsFromServer();

			RegionVM selected = await _dialogs.ShowRegionSelection(ToRegionsVM(regions), true);
			// Null means the user closed the dialog. Nothing is saved and the deposit screen stays
			// closed.
			if (selected == null)
				return;

			// The selection is matched back to the server record by Code, which ToRegionsVM used
			// as the view-model id.
			RegionDTO region = regions.FirstOrDefault(x => x.Code == selected.Id);
			if (region == null)
			{
				Log.Error("Не удалось подорбать регион из списка после выбора региона в далоге");
				return;
			}

			await SaveRegionInfo(region);

			await ShowDeposit(region.Code, region.BankCardComissionAmount);
		}


		private async Task GetBankCommissionFromServerAndShowDeposit(Int32 regionId)
		{
			RegionDTO[] regions = await LoadRegionsFromServer();
			RegionDTO region = regions.FirstOrDefault(x => x.Code == regionId);
			// The stored region is not in the server's list, so the user is asked to choose a
			// region.
			if (region == null)
			{
				RegionVM selected = await _dialogs.ShowRegionSelection(ToRegionsVM(regions), true);
				if (selected == null)
					return;

				region = regions.FirstOrDefault(x => x.Code == selected.Id);
				if (region == null)
				{
					Log.Error("Не удалось подорбать регион из списка после выбора региона в диалоге");
					return;
				}
			}

			// This also runs when the stored region matched, so the server's current commission
			// for it is written to settings.
			await SaveRegionInfo(region);

			await ShowDeposit(region.Code, region.BankCardComissionAmount);
		}


		private async Task<RegionDTO[]> LoadRegionsFromServer()
		{
			// The busy indicator is hidden in finally even when the request throws. The exception
			// still reaches Invoke's handlers.
			await ShowBusy("Загрузка данных с сервера");
			try
			{
				String phoneNumber = await _userData.GetVerifiedPhoneNumber();
				Int32 localVersion = await _rep.KeyValues.GetTariffsVersion();

				var req = new BaseDeviceRequest
				{
					PhoneNumber = phoneNumber,
					DeviceTime = DateTimeOffset.Now,
					TariffsFileVersion = localVersion
				};

				GetRegionsListResponse resp = await _server.GetRegionList(req, CancellationToken.None);
				return resp.Regions;
			}
			finally
			{
				await HideBusy();
			}
		}
		
		private static System.Collections.Generic.List<RegionVM> ToRegionsVM(RegionDTO[] regions)
		{
			// Display names come from RegionMap by code, not from the server's record.
			return regions.Select(x => new RegionVM(x.Code, RegionMap.GetNameById(x.Code))).ToList();
		}


		/// <summary>
		/// Сохраняет в настройках приложения код региона и комиссию банка за операцию пополнения онлайн
		/// </summary>
		private async Task SaveRegionInfo(RegionDTO region)
		{
			// Both values must be saved for Invoke to skip the server on the next tap.
			await _userData.SaveRegionId(region.Code);
			await _userData.SaveBankCommission(region.BankCardComissionAmount);
		}


		private Task ShowDeposit(Int32 regionCode, Decimal commission)
		{
			// A navigation failure goes to the handler passed here, which only logs it. No error
			// dialog is shown from Invoke for it.
			return RunBusy(() => _navigation.ShowDeposit(regionCode, commission), (ex) => Log.Error(ex, "Ошибка открытия экрана пополнения"));
		}


		private static readonly ILogger Log = Logs.Get<MainBalanceDepositInteractor>();
	}
}
