/*
 * Drives the app on a simulated phone against the stub server through the rider's wallet. It
 * covers buying passes from the balance and by SBP, topping up by SBP and by card within the
 * amount limits, the auto-replenishment switch, the replenishment history, and the bank and
 * subscription settings. Each test starts its own phone and registers to the main page, then taps
 * and types by visible text and waits for screen text. Payments a bank would confirm are settled
 * by posting to the stub server's endpoints, and server state is read back through the Rider
 * helpers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace TransportMobileClient.Tests
{
    [Collection(HostCollection.Name)]
    public class WalletJobsTests
    {
        [Fact]
        public async Task Job11And15_APassBoughtFromTheWalletIsAmongTheActivePasses_AndTheBalanceDrops()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            await Rider.TopUp(phone, 400);
            phone.OpenMenu("Купить проездной");
            phone.WaitFor("10 поездок на маршруте №12 за 7 дней");
            phone.Tap("Купить проездной");
            phone.WaitFor("Покупка проездного");
            phone.Tap("Купить проездной");
            phone.WaitFor("Оплачен");
            // 400 topped up less the pass leaves 80, so this holds only while the stub sells this
            // pass for 320.
            Assert.Equal(80m, await Rider.Balance(phone));

            // A second later the ticket page gives way to the active passes (the menu's "Мои проездные").
            var screen = phone.WaitFor("| Курская область | Маршруты №12");
            // After the purchase the active pass list is shown; for a purchase on the 1st the last
            // valid day is the 7th, hence six days are added to today.
            Assert.Equal("ActivePassListPage", phone.PageName);
            // 7 days, the day of purchase the first.
            Assert.Contains("Действует по: | " + DateTime.Now.AddDays(6).ToString("dd.MM.yyyy"), screen);
        }

        [Fact]
        public async Task Job11_APassPaidBySbpWaitsForTheBank_ThenShowsWithItsTrips()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт 0.00 ₽");
            phone.OpenMenu("Купить проездной");
            phone.WaitFor("30 поездок на маршрутах №12 и №7");
            // The 30-trip pass, paid by SBP only, is the last offer.
            var offer = phone.Screen.Split('\n').Last(l => l.Contains("Tap: Купить проездной"));
            // The offer is tapped by the number in square brackets on its screen line, because
            // every offer carries the same button text.
            phone.Host.Command("tap " + Regex.Match(offer, @"\[(\d+)\]").Groups[1].Value);
            phone.WaitFor("Проездной оформляется");
            var payment = await Rider.LastId(phone, "DirectPayments");
            Assert.Empty((await Rider.Account(phone)).GetProperty("Passes").EnumerateArray());

            await phone.Server.Post($"stub/direct-payments/{payment}/pay");
            // The wait is given 30 s for the app to learn of the payment and list the pass.
            var screen = phone.WaitFor("Осталось поездок", 30);
            Assert.Contains("30 поездок на маршрутах №12 и №7", screen);
            Assert.Contains("Осталось поездок: | 30", screen);
        }

        [Fact]
        public async Task Job12_TopUpsBySbpAndByCardAreListedAndGrowTheBalanceWhenPaid_AmountsOutside10To3000AreRefused()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            phone.Tap("Пополнить");
            // 9 and 3001 lie just outside the accepted 10 to 3000 range; each is refused with its
            // own alert, which is dismissed before the next try.
            foreach (var (amount, message) in new[] { ("9", "меньше минимальной: 10₽"), ("3001", "больше максимальной: 3000₽") })
            {
                phone.Type("(Введите сумму", amount);
                phone.Tap("Пополнить");
                phone.WaitFor(message);
                phone.Tap("OK");
            }
            phone.Host.Command("back");
            // The minimum, 10, is then accepted, and it later shows as +10.00 ₽ in the history.
            await Rider.TopUp(phone, 10);

            phone.Tap("Пополнить");
            phone.Type("(Введите сумму", "200");
            phone.Tap("Банковской картой");
            // Paying 200 by card asks 205, yet only the 200 is credited: the balance below ends at
            // 10 + 200 = 210.
            Assert.Contains("Сумма к оплате 205", phone.Screen);
            phone.Tap("Пополнить");
            var replenishment = await Rider.LastId(phone, "Replenishments");
            // The card payment opens the stub's gate page for this replenishment in the web view.
            // The stub is marked paid before the web view is sent to the success address, and the
            // app then shows its success alert.
            phone.WaitFor($"WebView: {phone.Server.BaseUrl}stub/gate/replenishments/{replenishment}");
            await phone.Server.Post($"stub/replenishments/{replenishment}/pay");
            phone.Do("navigate", "WebView", "https://payment-gate.example/success");
            phone.WaitFor("Оплата прошла успешно");
            phone.Tap("OK");

            phone.Tap("Мой счёт");
            var screen = phone.WaitFor("+200.00 ₽");
            Assert.Contains("+10.00 ₽", screen);
            Assert.Contains("Банковская карта", screen);
            phone.Host.Command("back");
            phone.WaitFor("Мой счёт 210.00 ₽");
        }

        [Fact]
        public async Task Job13_TheAutoReplenishmentSwitchReachesTheServer_FromTheDepositPageAndFromTheSettings()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            phone.Tap("Пополнить");
            phone.Tap("Банковской картой");
            // Ticking the box on the deposit page sets the flag on the server right away, while
            // the Settings switch turns it off only once Save is tapped.
            phone.Do("toggle", "CheckBox: off");
            phone.WaitFor("CheckBox: on");
            Assert.True((await Rider.Account(phone)).GetProperty("AutoReplenishment").GetBoolean());

            phone.Host.Command("back");
            phone.OpenMenu("Настройки");
            phone.Do("toggle", "Switch: on");
            phone.Tap("Сохранить");
            phone.WaitFor("Сканировать QR-код");
            Assert.False((await Rider.Account(phone)).GetProperty("AutoReplenishment").GetBoolean());
        }

        [Fact]
        public async Task Job14_TheOpenHistoryShowsTheBalanceOnceTheBankPaysTheTopUp()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            phone.Tap("Пополнить");
            phone.Type("(Введите сумму", "50");
            phone.Tap("Пополнить");
            phone.WaitFor("Сканировать QR-код");
            phone.Tap("Мой счёт");
            // The SBP top-up of 50 is listed at once, while the balance still reads 0.00 ₽ because
            // the bank has not paid yet.
            var screen = phone.WaitFor("+50.00 ₽ |");
            Assert.Contains("СБП | Пополнение счета", screen);
            Assert.True(Rider.Shows(screen, "0.00 ₽"), screen);

            await phone.Server.Post($"stub/replenishments/{await Rider.LastId(phone, "Replenishments")}/pay");
            // The page asks again every 15 s; the balance worker every 30 s.
            Assert.True(phone.Host.WaitFor(() => Rider.Shows(phone.Screen, "50.00 ₽"), TimeSpan.FromSeconds(50)), phone.Screen);
            Assert.Equal("ReplenishmentListPage", phone.PageName);
        }

        [Fact]
        public async Task Job18_SettingsSaveTheBankUsedByTheNextSbpLink_AndCancelTheSbpSubscriptions()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            // Choosing a route by hand and turning on the switch creates an SBP subscription,
            // which the stub confirms so Settings has one to cancel.
            Rider.ChooseRouteByHand(phone, "№12 |", "А123ВС46");
            phone.Do("toggle", "Switch: off");
            phone.WaitFor("Switch: on");
            await phone.Server.Post($"stub/subscriptions/{await Rider.LastId(phone, "Subscriptions")}/confirm");
            phone.Host.Command("sleep");
            phone.Host.Command("resume");
            phone.Tap("Отмена");

            phone.OpenMenu("Настройки");
            phone.Tap("Курская область");
            phone.WaitFor("Выберите регион");
            phone.Tap("Курская область");
            phone.Tap("Не выбран");
            phone.Tap("Т-Банк");
            phone.WaitFor("Отменить подписки СБП");
            // The cancel button may start disabled, so the test polls up to 15 s before tapping
            // it.
            Assert.True(phone.Host.WaitFor(() => phone.IsEnabled("Отменить подписки СБП"), TimeSpan.FromSeconds(15)), phone.Screen);
            phone.Tap("Отменить подписки СБП");
            phone.WaitFor("Подписки СБП успешно отменены");
            phone.Tap("OK");
            Assert.Empty((await Rider.Account(phone)).GetProperty("Subscriptions").EnumerateArray());
            phone.Tap("Сохранить");

            // Once a bank is chosen in Settings, the next SBP top-up opens a link whose scheme
            // comes from that choice; the link is captured from the launcher's printed output.
            phone.Tap("Пополнить");
            phone.Type("(Введите сумму", "50");
            // The phone's launcher (the Xamarin.Essentials stand-in) prints what it opens.
            Assert.Contains("[launcher] bank100000000004://qr.nspk.ru/", Phone.Printed(() =>
            {
                phone.Tap("Пополнить");
                phone.WaitFor("Сканировать QR-код");
            }));
        }
    }
}
