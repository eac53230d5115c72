/*
 * Trip tests choose routes by QR scan or by hand, price them, pay from the balance, by pass or by
 * SBP, and work the SBP subscription switch, then check what the stub server recorded. Rider
 * gathers the shared steps. Account reads the rider's JSON from the stub, and Balance and LastId
 * read fields of it. TopUp, ChooseRouteByHand and Scan replay a rider's taps. Three tests call app
 * classes directly, without the host: the QR parser's error text, the passes offered for payment,
 * and the rule that sends a trip to SBP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TransportMobileClient.Services.QRCode;
using TransportMobileClient.Storage;
using TransportMobileClient.ViewModels;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>What the server holds for the rider, and a top-up as a rider makes it (job 12 by SBP).</summary>
    internal static class Rider
    {
        /// <summary>
        /// Fetches fresh JSON on every call, so each value reflects the server at that moment.
        /// </summary>
        public static async Task<JsonElement> Account(Phone phone) =>
            JsonDocument.Parse(await phone.Server.Http.GetStringAsync("stub/accounts/" + Uri.EscapeDataString(Phone.Number))).RootElement;

        public static async Task<decimal> Balance(Phone phone) => (await Account(phone)).GetProperty("Balance").GetDecimal();

        /// <summary>
        /// Returns the id of the newest entry in the named array, e.g. "Replenishments". Last
        /// throws on an empty list.
        /// </summary>
        public static async Task<int> LastId(Phone phone, string list) =>
            (await Account(phone)).GetProperty(list).EnumerateArray().Last().GetProperty("Id").GetInt32();

        /// <summary>Tops up by SBP, the bank pays, and the balance shown after the history page has been opened.</summary>
        public static async Task TopUp(Phone phone, int rubles)
        {
            phone.WaitFor("Мой счёт");
            phone.Tap("Пополнить");
            // The amount field is found by its line text. The second Пополнить tap sends the
            // amount.
            phone.Type("(Введите сумму", rubles.ToString());
            phone.Tap("Пополнить");
            phone.WaitFor("Сканировать QR-код");
            // The top-up just requested is the last replenishment. Paying it on the stub credits
            // the account.
            await phone.Server.Post($"stub/replenishments/{await LastId(phone, "Replenishments")}/pay");
            // Opening the history page and coming back makes the main page show the new balance,
            // e.g. 100 as "Мой счёт 100.00 ₽".
            phone.Tap("Мой счёт");
            phone.WaitFor("Пополнение счета");
            phone.Host.Command("back");
            phone.WaitFor($"Мой счёт {rubles}.00 ₽");
        }

        public static void ChooseRouteByHand(Phone phone, string route, string vehicle)
        {
            phone.Tap("Выбрать маршрут");
            phone.Tap("OK");
            phone.Tap(route);
            phone.Tap(vehicle);
        }

        /// <summary>
        /// Opens the camera page, then hands the code text to the host as the scan result.
        /// </summary>
        public static void Scan(Phone phone, string code)
        {
            phone.Tap("Сканировать QR-код");
            phone.WaitFor("QR camera preview");
            phone.Host.Command("scan " + code);
        }

        /// <summary>
        /// Compares whole trimmed lines, so "35" finds a price line of its own but not "350" or
        /// "Маршрут 35".
        /// </summary>
        public static bool Shows(string screen, string line) => screen.Split('\n').Any(l => l.Trim() == line);
    }

    [Collection(HostCollection.Name)]
    public class TripJobsTests
    {
        [Fact]
        public async Task Job4_ARouteCodeAndAnSbpLinkLeadToThePayBlock_AnotherCodeIsRefused()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            // A route code with a vehicle leads to the pay block for №12А at 35.
            Rider.Scan(phone, "https://vb.example/route?c=1&m=102&v=А123ВС46");
            var screen = phone.WaitFor("№12А Вокзал - Северный");
            Assert.True(Rider.Shows(screen, "35"), screen);
            Assert.Contains("Оплатить проезд", screen);

            phone.Tap("Отмена");
            // An SBP link also opens the pay block, here for a tram at 30 paid through SBP.
            Rider.Scan(phone, "https://qr.nspk.ru/AS20000000000000000000000000000001");
            screen = phone.WaitFor("Трамвай №3 Парк - Мясокомбинат");
            Assert.True(Rider.Shows(screen, "30"), screen);
            Assert.Contains("Оплата через СБП", screen);

            phone.Tap("Отмена");
            // The same code without its v part is refused, and after OK the scan button is shown
            // again.
            Rider.Scan(phone, "https://vb.example/route?c=1&m=102");
            phone.WaitFor("Маршрут не найден");
            phone.Tap("OK");
            Assert.Contains("Сканировать QR-код", phone.Screen);
        }

        [Fact]
        public async Task Job5And8_ARouteAndVehicleChosenByHand_PaidFromTheBalance_ShowTheTicketAndTheServerChargesThePrice()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            await Rider.TopUp(phone, 100);
            phone.Tap("Выбрать маршрут");
            phone.Tap("OK");
            phone.Tap("№12А |");
            // Typing digits filters the vehicles, so a plate without 789 drops out of the list.
            phone.Type("введите цифры номера ТС", "789");
            Assert.DoesNotContain("А123ВС46", phone.Screen);
            phone.Tap("Е789КХ46");
            Assert.True(Rider.Shows(phone.WaitFor("Оплатить проезд"), "35"), phone.Screen);

            phone.Tap("Оплатить проезд");
            Assert.Contains("Маршрут №12А Вокзал - Северный", phone.WaitFor("Спасибо!"));
            // The 100 topped up, less the 35 fare, leaves 65 on the server.
            Assert.Equal(65m, await Rider.Balance(phone));
            phone.Host.Command("back");
            phone.WaitFor("Мой счёт 65.00 ₽");
        }

        [Fact]
        public async Task Job6_TheServerNamesTheVehiclesSubRoute_OrTheRiderChoosesIt()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            // The scanned vehicle's sub-route is named by the server, so the price of 30 shows
            // without a question.
            Rider.Scan(phone, "https://vb.example/route?c=1&m=105&v=В456ОР46");
            Assert.True(Rider.Shows(phone.WaitFor("№7 Рынок - Вокзал"), "30"), phone.Screen);

            phone.Tap("Отмена");
            // Chosen by hand, this vehicle leaves the sub-route to the rider, and №7К costs 40.
            Rider.ChooseRouteByHand(phone, "№7 |", "Е789КХ46");
            phone.WaitFor("Выбор номера подмаршрута");
            Assert.Equal("SubRouteManualSelectionPage", phone.PageName);
            phone.Tap("№7К |");
            Assert.True(Rider.Shows(phone.WaitFor("№7К Рынок - Аэропорт"), "40"), phone.Screen);
        }

        [Fact]
        public async Task Job7_AZoneTripIsPricedFromItsInStopToItsOutStop()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            await Rider.TopUp(phone, 200);
            // The server names the vehicle's sub-route, which has the zones: the in stop is asked for once.
            Rider.ChooseRouteByHand(phone, "№106 |", "Т106ТТ46");
            phone.WaitFor("Выбор остановки входа");
            phone.Host.Command("back");
            phone.WaitFor("Выбрать маршрут");
            Assert.Equal("MainPage", phone.PageName);

            // On №105 the rider picks both stops. Касторное to Железногорск costs 100, so the 200
            // balance drops to 100.
            Rider.ChooseRouteByHand(phone, "№105 |", "К321МН46");
            phone.WaitFor("Выбор остановки входа");
            phone.Tap("Касторное");
            phone.WaitFor("Выбор остановки выхода");
            phone.Tap("Железногорск");
            var screen = phone.WaitFor("Оплатить проезд");
            Assert.True(Rider.Shows(screen, "100"), screen);
            Assert.Contains("Касторное", screen);

            phone.Tap("Оплатить проезд");
            Assert.Contains("Касторное - Железногорск", phone.WaitFor("Спасибо!"));
            Assert.Equal(100m, await Rider.Balance(phone));
        }

        [Fact]
        public async Task Job8_APassBoughtFromTheRoutesOfferPaysTheTripAndLosesOneTrip()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            await Rider.TopUp(phone, 400);
            Rider.ChooseRouteByHand(phone, "№12 |", "А123ВС46");
            // With 400 on the balance, the route offers a pass of 10 trips for 320.
            phone.WaitFor("10 поездок за неделю за 320.00 ₽");
            phone.Tap("Купить проездной");
            phone.WaitFor("Оплачен");
            // A second later the ticket page goes back by itself; the route stays chosen, now with the pass to pay.
            Assert.True(Rider.Shows(phone.WaitFor("Использовать проездной"), "10"), phone.Screen);
            phone.Tap("Использовать проездной");
            phone.WaitFor("Спасибо!");
            var pass = (await Rider.Account(phone)).GetProperty("Passes").EnumerateArray().Single();
            // One trip used leaves 9. The balance is 400 less the 320 for the pass, because the
            // pass paid the fare.
            Assert.Equal(9, pass.GetProperty("RemainingTravelCount").GetInt32());
            Assert.Equal(80m, await Rider.Balance(phone));

            phone.Host.Command("back");
            Rider.ChooseRouteByHand(phone, "№12 |", "А123ВС46");
            // Choosing the route again offers the pass once more, now with 9 trips.
            Assert.True(Rider.Shows(phone.WaitFor("Проездной ещё раз"), "9"), phone.Screen);
        }

        [Fact]
        public async Task Job9_ABalanceShortOfThePriceGoesToSbp_TheTripWaitsUntilTheBankPays()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт 0.00 ₽");
            Rider.ChooseRouteByHand(phone, "№12А |", "А123ВС46");
            Assert.Contains("Оплата через СБП", phone.WaitFor("Оплатить проезд"));
            phone.Tap("Оплатить проезд");
            phone.WaitFor("Билет оформляется");
            var payment = (await Rider.Account(phone)).GetProperty("DirectPayments").EnumerateArray().Single();
            Assert.Equal("WaitPayment", payment.GetProperty("Status").GetString());
            // The amount counts hundredths of the price: 3500 for the 35 fare.
            Assert.Equal(3500, payment.GetProperty("Amount").GetInt32());

            await phone.Server.Post($"stub/direct-payments/{payment.GetProperty("Id").GetInt32()}/pay");
            phone.WaitFor("Спасибо!", 30);
            // The bank paid the trip directly, so the balance stays at zero.
            Assert.Equal(0m, await Rider.Balance(phone));
        }

        [Fact]
        public async Task Job10_TheSbpSubscriptionSwitchSubscribesOnTheRoutesCarrier_IsOnOnceConfirmed_AndOffOnAnotherCarriersRoute()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.WaitFor("Мой счёт");
            Rider.ChooseRouteByHand(phone, "№12 |", "А123ВС46");
            phone.WaitFor("Автоподписка СБП");
            // The switch is found by its "Switch: off" line and shows on at once.
            phone.Do("toggle", "Switch: off");
            phone.WaitFor("Switch: on");
            // The subscriptions worker reads the server's confirmed subscriptions (none yet) on the next start.
            phone.Host.Command("sleep");
            phone.Host.Command("resume");
            // Meanwhile, the server already holds a subscription for carrier 1 that is not
            // confirmed.
            phone.WaitFor("Switch: off");
            var subscription = (await Rider.Account(phone)).GetProperty("Subscriptions").EnumerateArray().Single();
            Assert.Equal(1, subscription.GetProperty("CarrierId").GetInt32());

            // Confirming it and resuming again turns the switch on within 20 seconds.
            await phone.Server.Post($"stub/subscriptions/{subscription.GetProperty("Id").GetInt32()}/confirm");
            phone.Host.Command("sleep");
            phone.Host.Command("resume");
            phone.WaitFor("Switch: on", 20);

            // The tram's carrier has no subscription: the switch says so as soon as its code is scanned.
            phone.Tap("Отмена");
            Rider.Scan(phone, "https://vb.example/route?c=2&m=103&v=1021");
            // The tram's page comes from a scan, and its switch line reads off.
            Assert.Contains("Switch: off", phone.WaitFor("Трамвай №3 Парк - Мясокомбинат"));
        }

        [Fact]
        public void QrCodeParserNamesAParameterThatIsNoNumber()
        {
            // A c value that is not a number makes Parse throw, and the message names the
            // parameter.
            Assert.Equal("Не удалось разобрать параметр c как число",
                Assert.Throws<QRCodeParserException>(() => new QRCodeParser().Parse("https://vb.example/r?c=x&m=103&v=1021")).Message);
        }

        [Fact]
        public void ADelayedActivationPassNotYetActivatedIsOfferedForPayment_AnotherByDatePassWithoutAnEndDateIsNot()
        {
            // Both passes are held and by date. Only the delayed-activation one, not yet
            // activated, is offered, and no pass counts as activated.
            var delayed = new Pass { Id = 202, IsByDate = true, IsDelayedActivation = true };
            var byDate = new Pass { Id = 201, IsByDate = true };
            var held = new List<ActivePass> { new() { LongTicketTypeId = 202 }, new() { LongTicketTypeId = 201 } };
            var offered = GetPassesForPayment.Run(held, new List<Pass> { byDate, delayed }, DateTime.Now);
            Assert.Equal(new[] { delayed }, offered.Passes.Select(x => x.Pass));
            Assert.Null(offered.ActivatedPass);
        }

        [Theory]
        // A zone's price counts, not the route's; a pass, or a route paid by SBP, decides on its own.
        [InlineData(40, false, null, true, 40, false)]
        [InlineData(40, false, 30, true, 35, false)]
        [InlineData(40, true, null, true, 1000, true)]
        [InlineData(40, true, null, false, 0, false)]
        public void ATripGoesToSbpWhenNoPassPaysAndTheBalanceIsShortOfItsPrice(int routePrice, bool payBySbp, int? zonePrice,
            bool noPass, int balance, bool direct)
        {
            var route = new Route { Price = routePrice, PayBySbp = payBySbp };
            // A null zone leaves the route's price in force. Otherwise the third RouteZone
            // argument gives the zone price.
            var zone = zonePrice is { } price ? new RouteZone(null, null, price, true) : null;
            // Rows traced: 40 on the balance covers 40, so not direct. Zone 30 replaces 40, so 35
            // covers it. An SBP route goes direct even with 1000. A pass pays, so even a zero
            // balance is not direct.
            Assert.Equal(direct, IsDirectPayment.ForRoutePayment(route, zone, noPass, balance));
        }
    }
}
