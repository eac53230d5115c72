/*
 * Checks, explains and asynchronously requests runtime permissions. PermissionType defines only
 * one value, ReceiveSms, which equals 0.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TransportMobileClient.Services
{
    public interface IPermissionService
    {
        bool IsGranted(PermissionType p);
        bool ShouldShowRequestPermissionRationale(PermissionType p);
        Task<bool> RequestPermissionAsync(PermissionType p);
    }
    
    public enum PermissionType
    {
        ReceiveSms
    }
}
