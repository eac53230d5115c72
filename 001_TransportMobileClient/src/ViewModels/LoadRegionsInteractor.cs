/*
 * Loads the regions that have routes, each named through RegionMap, and picks the region saved in
 * user settings. The saved region is returned only if its id is positive and matches a loaded
 * region. Otherwise SelectedRegion is null, and a warning is logged when a positive id has no
 * match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using NLog;

namespace TransportMobileClient.ViewModels;

public record LoadRegionsResult(List<RegionVM> Regions, RegionVM SelectedRegion);

public class LoadRegionsInteractor
{
    private readonly SqliteRepository _rep;
    private readonly IUserDataStorage _userData;
    private static readonly ILogger Log = Logs.Get<LoadRegionsInteractor>();

    public LoadRegionsInteractor(SqliteRepository rep, IUserDataStorage userData)
    {
        this._rep = rep;
        this._userData = userData;
    }

    public async Task<LoadRegionsResult> Run()
    {
        var regions = await LoadRegions();
        // Regions must be loaded first because the saved id is looked up in that list.
        var regionFromSettings = await GetSelectedRegionFromSettings(regions);
        return new LoadRegionsResult(regions, regionFromSettings); 
    }

    private async Task<List<RegionVM>> LoadRegions()
    {
        var ids = await _rep.Routes.GetRegionIds();
        return ids.Select(id => new RegionVM(id, RegionMap.GetNameById(id))).ToList();
    }

    private async Task<RegionVM> GetSelectedRegionFromSettings(IEnumerable<RegionVM> regions)
    {
        var regionId = await _userData.GetRegionId();
        // An id of zero or less means no region is saved, so nothing is selected and nothing is
        // logged.
        if (regionId <= 0)
        {
            return null;
        }

        var region = regions.FirstOrDefault(x => x.Id == regionId);
        if (region == null)
        {
            Log.Warn($"Сохраненный ранее регион не найден среди всех доступных: RegionId={regionId}");
        }

        return region;
    }
}
