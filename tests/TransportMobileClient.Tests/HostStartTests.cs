/*
 * Runs App through the host against the stub server, each time in a fresh data folder. One test
 * checks that a new install lands on the Telegram phone registration page with its view model. The
 * other builds a version-3 database by hand, lets App start on it, then reopens the file and
 * expects the single route to have Number and Letter taken from its name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using SQLite;
using TransportMobileClient.Features.Registration.TelegramPhoneVerification;
using TransportMobileClient.Storage;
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

        /// <summary>
        /// Gives a new folder name under the temp folder on each call. The folder is not created
        /// here, which is why the migration test creates it before writing data.db.
        /// </summary>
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

        [Fact]
        public async Task AnInstallWithAVersion3DatabaseStartsWithItsRoutesNumberedFromTheirNames()
        {
            await using var server = await StubServer.Start();
            var dataDir = HostCollection.NewDataDir();
            Directory.CreateDirectory(dataDir);
            var dbPath = Path.Combine(dataDir, "data.db");
            using (var db = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true))
            {
                // The tables of version 3: the route's columns of later versions are not there yet.
                db.CreateTable<Route>();
                db.CreateTable<KeyValue>();
                db.CreateTable<Ticket>();
                // From the name "№12А Вокзал - Северный", App is expected to give Number 12 and
                // Letter "А", the Cyrillic letter after the digits.
                db.Insert(new Route { CarrierId = 1, CarrierName = "ООО Автоколонна 1", RouteId = 102, Name = "№12А Вокзал - Северный" });
                foreach (var column in new[] { "Number", "Letter", "MinDevVer", "PayBySbp", "SubTripRequire", "SubTripAskOnline", "ParentRouteId" })
                    db.Execute($"ALTER TABLE Routes DROP COLUMN {column}");
                // user_version is SQLite's integer header field; 3 marks this file as the
                // version-3 database the test starts from.
                db.Execute("PRAGMA user_version = 3");
            }

            using (var host = HostApp.Start(dataDir, server.BaseUrl.ToString()))
                Assert.True(host.WaitFor(() => host.CurrentPage is TelegramPhoneVerificationPage, TimeSpan.FromSeconds(20)), host.Show());
            using (var db = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true))
            {
                // Single also fails if the route was lost or duplicated during the upgrade.
                var route = db.Table<Route>().Single();
                Assert.Equal((12, "А"), (route.Number, route.Letter));
            }
        }
    }
}
