using System;
using System.IO;
using System.Threading.Tasks;
using AndroidHost;
using TransportMobileClient.Features.Registration.TelegramPhoneVerification;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// Tests that start App through the host (stubs/AndroidHost): Xamarin.Forms keeps its state in statics, so they
    /// run one at a time in this collection, each with a new data folder.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class HostCollection
    {
        public const string Name = "App started by the host";

        public static string NewDataDir() =>
            Path.Combine(Path.GetTempPath(), "transit-tests", Guid.NewGuid().ToString("N"));
    }

    [Collection(HostCollection.Name)]
    public class HostStartTests
    {
        [Fact]
        public async Task NewInstallOpensTelegramRegistration()
        {
            await using var server = await StubServer.Start();
            using var host = HostApp.Start(HostCollection.NewDataDir(), server.BaseUrl.ToString());

            Assert.True(host.WaitFor(() => host.CurrentPage is TelegramPhoneVerificationPage, TimeSpan.FromSeconds(20)), host.Show());
            Assert.IsType<TelegramPhoneVerificationVM>(host.CurrentViewModel);
        }
    }
}
