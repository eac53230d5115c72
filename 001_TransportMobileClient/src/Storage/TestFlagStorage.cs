/*
 * Keeps a test-mode flag in the platform secure storage as "1" or "0". A missing key or any other
 * stored value reads back as false.
 */
using System.Threading.Tasks;
using Server.Client;
using Xamarin.Essentials;

namespace TransportMobileClient.Storage
{
    public class TestFlagStorage : ITestFlagStorage
    {
        const string TestModeKey = "User.TestMode";

        public async Task<bool> IsTestMode()
        {
            return await SecureStorage.GetAsync(TestModeKey) == "1";
        }

        public async Task SetTestMode(bool value)
        {
            await SecureStorage.SetAsync(TestModeKey, value ? "1" : "0");
        }
    }
}
