/*
 * Runs the steps after registration. It picks one of three welcome texts from the user's history.
 * It also lets the user choose a region from the server's list and stores that region's code and
 * bank card commission. TryChooseRegion requests the list, shows the dialog, looks up the choice
 * and saves it, in that order, and stops silently on cancel or on any error.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Storage;
using TransportMobileClient.ViewModels;
using static TransportMobileClient.Utils.Logs;

namespace TransportMobileClient.Features.Registration
{
    public class RegistrationInteractor : IRegistrationInteractor
    {
        private static readonly ILogger Log = Get<RegistrationInteractor>();
        
        private readonly IAppDialogService _dialogs;
        private readonly IUserDataStorage _userDataStorage;
        private readonly IServerClient _server;

        public RegistrationInteractor(IAppDialogService dialogs, IUserDataStorage userDataStorage, IServerClient server)
        {
            _dialogs = dialogs;
            _userDataStorage = userDataStorage;
            _server = server;
        }

        /// <summary>
        /// The order of the branches matters. oldLitepassUser wins over any value of
        /// reRegisterTimes. A count of zero gives the new-account text, and any other count,
        /// including a negative one, gives the restored-account text. For example, (false, 2) shows
        /// the third message.
        /// </summary>
        public async Task ShowSuccessfulRegistrationMessage(bool oldLitepassUser, int reRegisterTimes)
        {
            if (oldLitepassUser)
            {
                await _dialogs.ShowInfo("Добро пожаловать в Ваш Билет - удобное и простое приложение для оплаты проезда Вашим смартфоном. Для Вас создан новый электронный кошелек, обслуживаемый НКО Моби.Деньги. Оплачивайте проезд везде, где принимают Ваш Билет.");
            }
            else if (reRegisterTimes == 0)
            {
                await _dialogs.ShowInfo("Добро пожаловать в Ваш Билет - удобное и простое приложение для оплаты проезда Вашим смартфоном. Пополните Ваш счет при помощи банковской карты любого банка и оплачивайте проезд везде, где принимают Ваш Билет");
            }
            else
            {
                await _dialogs.ShowInfo("Добро пожаловать в Ваш Билет - удобное и простое приложение для оплаты проезда Вашим смартфоном. Ваш счет восстановлен и перенесен на это устройство. Оплачивайте проезд везде, где принимают Ваш Билет");
            }
        }

        public async Task TryChooseRegion(string phoneNumber)
        {
            try
            {
                // No token is passed, so this request cannot be cancelled.
                var resp = await _server.GetRegionList(new BaseDeviceRequest
                {
                    DeviceTime = DateTimeOffset.Now,
                    PhoneNumber = phoneNumber,
                    TariffsFileVersion = -1
                }, CancellationToken.None);
                
                var selectedRegion = await _dialogs.ShowRegionSelection(ToRegionVM(resp.Regions), false);
                // A null result means the dialog closed without a choice, so nothing is saved.
                if (selectedRegion == null) return;

                // The dialog returns a view model, so the DTO is found again by matching its Id to
                // Code. If codes repeat, the first match wins.
                var region = resp.Regions.FirstOrDefault(x => x.Code == selectedRegion.Id);
                if (region == null)
                {
                    Log.Error("Не удалось подорбать регион из списка после выбора региона в далоге");
                    return;
                }
                
                // The region id is saved before the commission. If the second save fails, the id
                // stays stored and the error is only logged.
                await SaveRegionInfo(region);
            }
            catch (Exception ex)
            {
                // Every error is logged and swallowed, including a null region list failing in
                // ToRegionVM, so callers cannot tell success from failure.
                Log.Error(ex, "Ошибка выбора региона");
            }
        }

        /// <summary>
        /// Keeps the server's order and takes display names from RegionMap by code.
        /// </summary>
        private System.Collections.Generic.List<RegionVM> ToRegionVM(RegionDTO[] regions)
        {
            return regions
                .Select(x => new RegionVM(x.Code, RegionMap.GetNameById(x.Code)))
                .ToList();
        }

        private async Task SaveRegionInfo(RegionDTO region)
        {
            await _userDataStorage.SaveRegionId(region.Code);
            await _userDataStorage.SaveBankCommission(region.BankCardComissionAmount);
        }
    }
}
