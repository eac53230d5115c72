using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Domain
{
    /// <summary>
    /// Turns a universal SBP link (https://qr.nspk.ru/...) into the link that opens the rider's
    /// preferred bank app directly: the bank's schema replaces the link's scheme. Without a
    /// preferred bank the link is returned unchanged.
    /// </summary>
    public class SbpUrlBankQualifier
    {
        private readonly IUserDataStorage _userData;

        public SbpUrlBankQualifier(IUserDataStorage userData)
        {
            _userData = userData;
        }

        public async Task<string> Invoke(string url)
        {
            var schema = await _userData.GetPreferredBankSchema();
            var schemeEnd = url.IndexOf("://");
            if (schema.IsNullOrEmpty() || schemeEnd < 0) return url;
            return schema + url.Substring(schemeEnd);
        }
    }
}
