/*
 * End-to-end registration tests run the app through Phone. Phone starts a HostApp against an
 * in-process StubServer with a fresh data folder. It finds screen elements by the text on their
 * lines in Host.Show(), reads the bracketed index from the matching line, and sends "verb index
 * argument" commands to the host. Assertions check both the current page type and what the stub
 * server holds, read over its /stub HTTP routes. RegisterByPhone and RegisterToMainPage chain the
 * steps that the other test classes reuse. Restart carries the data folder forward, so a test can
 * see what survives a new start.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidHost;
using Prism.Ioc;
using TransportMobileClient.Storage;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The app started as the host starts it, against the in-process stub server, with a new data folder; touched
    /// through the text screen's elements, found by the texts a user reads on them.
    /// </summary>
    public sealed class Phone : IAsyncDisposable
    {
        /// <summary>
        /// The number every test registers with. The ten digits typed into the phone field are this
        /// without its +7 prefix. Uri.EscapeDataString turns the + into %2B in the account routes.
        /// </summary>
        public const string Number = "+79001234567";

        /// <summary>
        /// The folder the running host uses. Restart replaces it with the copy, so it cannot be
        /// readonly.
        /// </summary>
        private string _dataDir;

        private Phone(StubServer server, string dataDir)
        {
            Server = server;
            _dataDir = dataDir;
            // The host starts as soon as a Phone is built, with the stub server's address as the
            // app's server URL.
            Host = HostApp.Start(dataDir, server.BaseUrl.ToString());
        }

        public StubServer Server { get; }
        public HostApp Host { get; private set; }

        /// <summary>
        /// Null while no page is shown. Tests compare the bare type name, e.g. "MainPage".
        /// </summary>
        public string PageName => Host.CurrentPage?.GetType().Name;

        public static async Task<Phone> Start()
        {
            // The server is awaited first because the host needs its bound port, which is only
            // known once BaseUrl exists.
            return new Phone(await StubServer.Start(), HostCollection.NewDataDir());
        }

        /// <summary>The app closed and started again on the same phone (a copy of its data: one start per folder).</summary>
        public void Restart()
        {
            // The old host is disposed before its folder is copied, so the copy is taken from a
            // closed app.
            Host.Dispose();
            var dataDir = HostCollection.NewDataDir();
            Directory.CreateDirectory(dataDir);
            // Only files at the folder's top level are copied, each under the same name.
            foreach (var file in Directory.GetFiles(_dataDir))
                File.Copy(file, Path.Combine(dataDir, Path.GetFileName(file)));
            // The copy becomes current, so a second Restart chains from this start's data rather
            // than the first one's.
            _dataDir = dataDir;
            Host = HostApp.Start(dataDir, Server.BaseUrl.ToString());
        }

        /// <summary>
        /// A fresh render on every read, so two reads can differ while workers are running.
        /// </summary>
        public string Screen => Host.Show();

        /// <summary>Runs `verb N argument` on the first element whose line holds the text, once it is shown.</summary>
        public string Do(string verb, string text, string argument = "")
        {
            string line = null;
            // Polls for up to 15 seconds. The assignment inside the lambda keeps the line found,
            // so it is not searched again.
            Host.WaitFor(() => (line = Element(text)) != null, TimeSpan.FromSeconds(15));
            // A timeout leaves line null. The exception carries the whole screen to show what was
            // there instead.
            if (line == null) throw new InvalidOperationException($"no '{text}' on the screen:\n{Screen}");
            // The element's index is the first bracketed number on its line, e.g. "  [7] Button:
            // Получить код" gives "7", which the host command addresses.
            var index = Regex.Match(line, @"\[(\d+)\]").Groups[1].Value;
            // TrimEnd drops the trailing space when there is no argument, so "tap 7 " is sent as
            // "tap 7".
            return Host.Command($"{verb} {index} {argument}".TrimEnd());
        }

        /// <summary>
        /// Only lines that begin with a bracketed index count as elements. The first one holding
        /// the text wins, so a text shared by two elements reaches the earlier one.
        /// </summary>
        private string Element(string text) =>
            Host.Show().Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\[\d+\]"));

        public string Tap(string text) => Do("tap", text);

        /// <summary>What the process prints while the steps run: the stub server and the phone's stand-ins print there.</summary>
        public static string Printed(Action steps)
        {
            // Console.Out is process-wide, so anything the server or host prints during the steps
            // is captured too. The finally restores the previous writer even if a step throws; the
            // capture is returned only when no step throws.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                steps();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        public string Type(string text, string value) => Do("type", text, value);

        /// <summary>
        /// An element counts as enabled unless its line carries the "(disabled)" marker. Unlike Do,
        /// this does not wait for the element to appear.
        /// </summary>
        public bool IsEnabled(string text) => !Element(text).Contains("(disabled)");

        /// <summary>Waits until the screen shows the text (the workers and dialogs come in their own time).</summary>
        public string WaitFor(string text, int seconds = 15)
        {
            // Fails with the screen dump if the text is not shown within the time allowed.
            Assert.True(Host.WaitFor(() => Host.Show().Contains(text), TimeSpan.FromSeconds(seconds)),
                $"'{text}' did not appear:\n{Screen}");
            // Lets pending work settle after the text appears, so the screen returned is stable
            // for the assertions that follow.
            Host.WaitIdle();
            return Screen;
        }

        /// <summary>Job 1 as a new user does it, up to the code the SMS fills in; the app then shows the welcome.</summary>
        public async Task RegisterByPhone()
        {
            // The first page offers the Telegram sign-in. This link switches to the phone-and-SMS
            // form.
            WaitFor("Не пользуетесь Телеграм");
            Tap("Не пользуетесь Телеграм");
            WaitFor("Получить код");
            // The number field is found by its mask placeholder. These ten digits plus the +7 make
            // Number.
            Type("000 000-00-00", "9001234567");
            // The first switch accepts the licence. Together with a full number, it enables the
            // code button, as the Job1 test checks.
            Do("toggle", "Switch");
            Tap("Получить код");
            // Dismisses the dialog that follows the code request.
            Tap("OK");
            // The stub server issued the code. Sending it inside an SMS text lets the app fill the
            // code field itself.
            Host.Command("sms Ваш код для входа: " + await Server.SmsCode(Number));
            Tap("Зарегистрироваться");
        }

        /// <summary>Registration through the welcome and the region dialog, to the main page.</summary>
        public async Task RegisterToMainPage()
        {
            await RegisterByPhone();
            // This OK closes the welcome. The region list follows.
            Tap("OK");
            WaitFor("Курская область");
            Tap("Курская область");
            // Every helper that follows RegisterToMainPage assumes the app is on MainPage.
            Assert.Equal("MainPage", PageName);
        }

        public string OpenMenu(string item)
        {
            // Opens the side menu first, then taps the item and returns the host's reply to that
            // tap.
            Tap("Menu button");
            return Tap(item);
        }

        public async ValueTask DisposeAsync()
        {
            // The host goes before the server it talks to.
            Host.Dispose();
            await Server.DisposeAsync();
        }
    }

    /// <summary>
    /// Sharing the HostCollection collection makes xUnit run these tests one after another, not in
    /// parallel with the other job classes.
    /// </summary>
    [Collection(HostCollection.Name)]
    public class RegistrationJobsTests
    {
        [Fact]
        public async Task S0_ARegisteredPhoneStartsInTheMainShell()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            // No registration steps run after the restart, so the main shell must come from the
            // stored data alone.
            phone.Restart();
            phone.WaitFor("Menu button");
            Assert.Equal("MainPage", phone.PageName);
            // Reads the app's root page through Host.Invoke. Its type must be the master-detail
            // shell that holds the menu, not only the main page.
            Assert.Contains("MainMasterDetailPage", phone.Host.Invoke(() => Xamarin.Forms.Application.Current.MainPage.GetType().Name));
        }

        [Fact]
        public async Task Job1And3_PhoneAndSmsCode_ThenRegion_ReachTheMainPageWithTheBalance()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();

            phone.WaitFor("Мой счёт 0.00 ₽");
            // The server side is checked too: the stub holds the new account with a zero balance,
            // read as JSON text.
            var account = await phone.Server.Http.GetStringAsync("stub/accounts/" + Uri.EscapeDataString(Phone.Number));
            Assert.Contains("\"Balance\": 0", account);
        }

        [Fact]
        public async Task Job1_RegistrationStaysDisabledForAShortNumberOrAnUnreadLicence_AnSmsWithoutACodeFillsNothing_AndAWrongCodeShowsTheError()
        {
            await using var phone = await Phone.Start();
            phone.WaitFor("Не пользуетесь Телеграм");
            phone.Tap("Не пользуетесь Телеграм");
            phone.WaitFor("Получить код");
            // Nine digits are one short of a full number, so the button stays disabled even with
            // the licence accepted.
            phone.Type("000 000-00-00", "900123456");
            phone.Do("toggle", "Switch");
            Assert.False(phone.IsEnabled("Получить код"));
            phone.Type("000 000-00-00", "9001234567");
            Assert.True(phone.IsEnabled("Получить код"));
            // Unticking the licence disables the button again. The next toggle restores it before
            // the code is asked for.
            phone.Do("toggle", "Switch");
            Assert.False(phone.IsEnabled("Получить код"));
            phone.Do("toggle", "Switch");

            phone.Tap("Получить код");
            phone.Tap("OK");
            // An SMS whose digits are not the code leaves the code entry empty, as the returned
            // screen line shows.
            Assert.Contains("Entry: \"\" (Введите код из СМС)", phone.Host.Command("sms Код не нужен, 12345 не код"));
            var code = await phone.Server.SmsCode(Phone.Number);
            // Types a code sure to differ from the real one: 111111, or 222222 when the real code
            // is 111111.
            phone.Type("Введите код из СМС", code == "111111" ? "222222" : "111111");
            phone.Tap("Зарегистрироваться");
            phone.WaitFor("Неверный код подтверждения");
            phone.Tap("OK");
            // After the error is dismissed, the app stays on the code page.
            Assert.Equal("PhoneVerificationPage", phone.PageName);
        }

        [Fact]
        public async Task Job2_TheTelegramLinkIsCheckedOnResume_AndWhenThePageAppearsAfterARestart_ThenReachesTheMainPage()
        {
            await using var phone = await Phone.Start();
            // The Telegram form has its own number field and register button, so no switch to the
            // SMS form happens here.
            phone.WaitFor("Зарегистрироваться");
            phone.Type("000 000-00-00", "9001234567");
            phone.Do("toggle", "Switch");
            phone.Tap("Зарегистрироваться");
            // The user goes to Telegram once the app has asked for the link and opened it.
            Assert.True(phone.Host.WaitFor(() => !phone.Host.Show().Contains("(busy)"), TimeSpan.FromSeconds(15)));

            // Sleeping and resuming makes the app check the link. It is not yet confirmed, so the
            // app says so.
            phone.Host.Command("sleep");
            phone.Host.Command("resume");
            phone.WaitFor("не подтверждена");
            phone.Tap("OK");

            // Marks the link confirmed on the stub server while the app is not checking.
            await phone.Server.Post("stub/telegram/" + Uri.EscapeDataString(Phone.Number) + "/confirm");
            // The app was closed meanwhile: the new start checks the link when its page appears, and keeps the
            // device id the link was asked for with.
            phone.Restart();
            phone.WaitFor("Добро пожаловать");
            // The device id is read from the app's own storage through its container. It is
            // compared with the id the server recorded for the account.
            var deviceId = await phone.Host.App.Container.Resolve<IUserDataStorage>().GetDeviceId();
            Assert.Equal((await Rider.Account(phone)).GetProperty("DeviceId").GetString(), deviceId);
            phone.Tap("OK");
            phone.WaitFor("Курская область");
            Assert.Equal("MainPage", phone.PageName);
        }

        [Fact]
        public async Task Job22_TheLicenceLinkShowsTheOfferInThePdfViewer()
        {
            await using var phone = await Phone.Start();
            phone.WaitFor("Правилами предоставления услуг");
            phone.Tap("Правилами предоставления услуг");
            var screen = phone.WaitFor("WebView");
            Assert.Equal("LicensePage", phone.PageName);
            // The screen's WebView line shows the source, which names the offer file.
            Assert.Contains("offer_MP_VB.pdf", screen);
        }

        [Fact]
        public async Task Job19_SupportSendsTheProblemWithTheZippedLogs()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.OpenMenu("Связь с разработчиком");
            // The first tap opens the form. The second, after the text is typed, sends it.
            phone.Tap("Отправить лог");
            phone.WaitFor("Введите текст обращения");
            phone.Type("Введите текст обращения", "Не открывается билет");
            phone.Tap("Отправить лог");
            phone.WaitFor("Сообщение отправлено");
            phone.Tap("OK");
            phone.WaitFor("Выбрать маршрут");

            // Single fails unless exactly one problem reached the server. A LogSize above zero
            // shows the logs were attached.
            var problem = System.Text.Json.JsonDocument.Parse(await phone.Server.Http.GetStringAsync("stub/problems")).RootElement.EnumerateArray().Single();
            Assert.Equal("Не открывается билет", problem.GetProperty("Description").GetString());
            Assert.True(problem.GetProperty("LogSize").GetInt32() > 0);
            Assert.Equal("MainPage", phone.PageName);
        }

        [Fact]
        public async Task Job20_ClosingTheAccountRemovesItOnTheServerAndReturnsToRegistration()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.OpenMenu("Закрыть аккаунт");
            phone.WaitFor("Закрытие аккаунта");
            phone.Tap("Закрыть аккаунт");
            // Waits until the confirmation alert offers its yes answer.
            phone.WaitFor("alert yes");
            // The stub server prints the account closed with the message the request carries.
            Assert.Contains("₽: ХВАТИТ!!!1!", Phone.Printed(() =>
            {
                // The answer and the wait run inside Printed, so the line the server prints for
                // the closing is captured.
                phone.Host.Command("alert yes");
                phone.WaitFor("Ваш аккаунт закрыт");
            }));
            phone.Tap("OK");

            // Closing returns to the first registration page. The server answers 404 for the
            // account's route.
            Assert.Equal("TelegramPhoneVerificationPage", phone.PageName);
            var account = await phone.Server.Http.GetAsync("stub/accounts/" + Uri.EscapeDataString(Phone.Number));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, account.StatusCode);
        }

        [Fact]
        public async Task Job21_LogoutFromTheMenuReturnsToRegistration()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            // The logout icon beside the phone number at the menu's top.
            phone.OpenMenu("(logout)");
            phone.WaitFor("alert yes");
            phone.Host.Command("alert yes");
            phone.WaitFor("Не пользуетесь Телеграм");
            Assert.Equal("TelegramPhoneVerificationPage", phone.PageName);
        }

        [Fact]
        public async Task Job21_TheServerBlockingTheAccountLogsTheAppOut()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            // The block happens only on the server. Sleeping and resuming makes the app ask again,
            // and the reply logs it out.
            await phone.Server.Post("stub/accounts/" + Uri.EscapeDataString(Phone.Number) + "/block");
            phone.Host.Command("sleep");
            phone.Host.Command("resume");
            phone.WaitFor("заблокирован Оператором");
            phone.Tap("OK");
            phone.WaitFor("Не пользуетесь Телеграм");
            Assert.Equal("TelegramPhoneVerificationPage", phone.PageName);
        }
    }
}
