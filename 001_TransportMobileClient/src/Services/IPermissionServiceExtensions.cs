/*
 * Requests a permission only when it is not granted yet. A granted permission returns an already
 * completed true task without prompting; otherwise the result of the service's own request is
 * returned.
 */
using System.Threading.Tasks;
using Prism.Ioc;

namespace TransportMobileClient.Services
{
    public static class IPermissionServiceExtensions
    {
        public static Task<bool> RequestPermissionIfNeededAsync(
            this IPermissionService service,
            PermissionType p)
        {
            if (!service.IsGranted(p))
            {
                return service.RequestPermissionAsync(p);
            }
            else
            {
                return Task.FromResult(true);
            }

        }
    }
}
