/*
 * Ticket tests pay trips on route №12 by SBP through PayTripBySbp. It reads the new direct
 * payment's id from the stub account and, when asked, tells the stub bank to pay it. The tests
 * then check the ticket list, the ticket page's view model, its QR code and check link, the refund
 * of a trip left unpaid, and the symbol demo reached from the menu. Each test starts its own Phone
 * and registers first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.ViewModels;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// Sharing the host collection keeps these tests from running alongside the other job classes.
    /// </summary>
    [Collection(HostCollection.Name)]
    public class TicketJobsTests
    {
        /// <summary>
        /// A trip on route №12, chosen by hand and paid by SBP (the new wallet is empty); the bank pays it when told
        /// to. Ends on the ticket's page.
        /// </summary>
        private static async Task<int> PayTripBySbp(Phone phone, bool bankPays)
        {
            // The balance shows once the routes (the tariffs) are stored.
            phone.WaitFor("Мой счёт");
            // The OK closes the dialog after the choose button. The route and the vehicle plate
            // are then tapped by their text.
            phone.Tap("Выбрать маршрут");
            phone.Tap("OK");
            phone.Tap("№12 |");
            phone.Tap("А123ВС46");
            phone.Tap("Оплатить");
            phone.WaitFor("Билет оформляется");
            // The payment just made is the last in the account's DirectPayments list. Its id
            // addresses the stub's pay route.
            var payment = (await Rider.Account(phone)).GetProperty("DirectPayments").EnumerateArray().Last().GetProperty("Id").GetInt32();
            if (bankPays)
            {
                // The ticket is confirmed only after the bank pays, so the wait allows 30 seconds.
                await phone.Server.Post($"stub/direct-payments/{payment}/pay");
                phone.WaitFor("Спасибо!", 30);
            }
            // The id is returned even when unpaid, so a test can look up that payment's status
            // later.
            return payment;
        }

        [Fact]
        public async Task Job16_TwoPaidTripsAreListedUnderTheirDate_OneOpensWithItsSymbolQrCodeAndCheck()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            await PayTripBySbp(phone, true);
            // Going back leaves the ticket page, so the second trip starts from the main page.
            phone.Host.Command("back");
            await PayTripBySbp(phone, true);
            phone.Host.Command("back");

            phone.OpenMenu("Мои билеты");
            var list = phone.WaitFor("СЕГОДНЯ");
            // Both tickets are list items under the today header, each reading as paid on №12.
            Assert.Equal(2, list.Split('\n').Count(l => l.Contains("Item:") && l.Contains("Маршрут №12 | Оплачен")));

            phone.Tap("Маршрут №12");
            var screen = phone.WaitFor("Спасибо!");
            // The server's last ticket supplies the symbol, colour and id that are compared with
            // the open page.
            var served = (await Rider.Account(phone)).GetProperty("Tickets").EnumerateArray().Last();
            var ticket = Assert.IsType<TicketVM>(phone.Host.CurrentViewModel);
            Assert.Equal(TicketStates.Confirmed, ticket.TicketState);
            // GetDynamicCodeSymbol maps the server's symbol name to the symbol the page shows,
            // which must appear in the screen text.
            Assert.Contains(TicketVM.GetDynamicCodeSymbol(served.GetProperty("Symbol").GetString()).symbol, screen);
            Assert.Equal(TicketVM.GetDynamicCodeColor(served.GetProperty("Color").GetString()), ticket.DynamicCodeColor);

            phone.Tap("QR-код");
            // The QR text begins with BQR:01 and holds the number's ten digits followed by -00.
            Assert.Contains("QR image: BQR:01;", phone.WaitFor("QR image"));
            Assert.Contains(";9001234567-00;", phone.Screen);
            phone.Host.Command("back");
            phone.Tap("Чек");
            // The check opens in a WebView at the stub's check route for the served ticket's id.
            Assert.Contains($"WebView: {phone.Server.BaseUrl}stub/checks/tickets/{served.GetProperty("Id").GetInt32()}", phone.WaitFor("WebView"));
        }

        [Fact]
        public async Task Job16_AnUnpaidTripCancelledAfterHalfAMinuteIsRefundedAndItsBankPaymentCancelled()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            var payment = await PayTripBySbp(phone, false);
            // Right after paying there is no cancel button. It appears later, so the wait below
            // allows 40 seconds.
            Assert.DoesNotContain("Отменить", phone.Screen);

            phone.WaitFor("Отменить", 40);
            phone.Tap("Отменить");
            // Shows matches whole trimmed lines, so the cancelling status must be a line of its
            // own.
            Assert.True(Rider.Shows(phone.WaitFor("Запрошен возврат"), "Отмена билета..."), phone.Screen);
            phone.WaitFor("Билет отменён пользователем", 30);
            phone.Tap("OK");
            Assert.True(Rider.Shows(phone.WaitFor("Возврат произведен"), "Билет отменён"), phone.Screen);
            Assert.Equal(TicketStates.Cancelled, Assert.IsType<TicketVM>(phone.Host.CurrentViewModel).TicketState);
            var served = (await Rider.Account(phone)).GetProperty("DirectPayments").EnumerateArray().Single(p => p.GetProperty("Id").GetInt32() == payment);
            // The bank payment behind the trip ends as cancelled on the server.
            Assert.Equal("OperationCancelled", served.GetProperty("Status").GetString());
        }

        [Fact]
        public async Task Job17_TheSymbolDemoOpensFromTheMenuAndSteps()
        {
            await using var phone = await Phone.Start();
            await phone.RegisterToMainPage();
            phone.OpenMenu("Символы билета");
            phone.WaitFor("№36 Ж/д вокзал - Гипермаркет Аршан");
            var demo = Assert.IsType<TicketSymbolDemoVM>(phone.Host.CurrentViewModel);
            // Records the starting pair. The Код tap must change only the symbol, and the Цвет tap
            // then the colour.
            var (symbol, color) = (demo.DynamicCodeName, demo.DynamicColorName);

            phone.Tap("Код");
            Assert.NotEqual(symbol, demo.DynamicCodeName);
            Assert.Equal(color, demo.DynamicColorName);
            phone.Tap("Цвет");
            Assert.NotEqual(color, demo.DynamicColorName);
        }
    }
}
