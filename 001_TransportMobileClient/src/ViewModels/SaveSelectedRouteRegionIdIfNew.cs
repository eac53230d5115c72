/*
 * Stores a chosen route's region as the user's region when it differs from the stored one, then
 * tells the user which region is now set.
 */
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public class SaveSelectedRouteRegionIdIfNew
    {
        private readonly IUserDataStorage _userData;
        private readonly IAppDialogService _dialogs;

        public SaveSelectedRouteRegionIdIfNew(
            IUserDataStorage userData,
            IAppDialogService dialogs)
        {
            _userData = userData;
            _dialogs = dialogs;
        }

        public async Task Run(int selectedRouteRegionId)
        {
            // Equal ids return early, so neither the save nor the dialog happens.
            if (await _userData.GetRegionId() == selectedRouteRegionId)
                return;
            await _userData.SaveRegionId(selectedRouteRegionId);
            var region = new RegionVM(selectedRouteRegionId, RegionMap.GetNameById(selectedRouteRegionId));
            await _dialogs.ShowInfo($"Ваш регион изменён на\n{region.DisplayText}\n\nПриятных поездок!");
        }
    }
}
