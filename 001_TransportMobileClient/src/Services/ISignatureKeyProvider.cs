/*
 * Supplies the signature key asynchronously; IUserDataStorage extends this interface.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.Services
{
    public interface ISignatureKeyProvider
    {
        Task<string> GetSignatureKey();
    }
}
