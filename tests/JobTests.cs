/*
 * Runs PelriRenPlugin through the in-memory front against the FtpServer fixture, checking what its
 * constructor, buttons, cafe-session events, card slides, timer and Dispose each do. xUnit builds
 * a new JobTests for every test, so the constructor below runs before each one. It points
 * Settings.Default at the fixture's port and account, sets Warehouse "9", PIN "2580" and a zero
 * download interval, and rewrites the three-guest list on the server. It then makes a new front
 * with both discount types, so Messages, Buttons and Subscriptions start from zero in every test.
 * The tests never hold the plug-in's effects directly: they read them back through the front and
 * through files on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LormeDor.Front.PelriRen.Properties;
using Resto.Front.Api;
using Xunit;

// The plug-in keeps static state, so the tests run one at a time and share one data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeDor.Front.PelriRen.Tests
{
    /// <summary>Each job of the plug-in, from its constructor through the in-memory front, against a real FTP server.</summary>
    public sealed class JobTests : IClassFixture<FtpServer>
    {
        /// <summary>
        /// One folder for every front in both test classes; nothing in these tests empties it, so
        /// files written there outlive a test.
        /// </summary>
        internal static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "PelriRenTests");

        /// <summary>
        /// Three CRLF-ended rows of five semicolon fields. 1234567 carries 10 and maps to EvlaRo10;
        /// 12345 carries 5 and maps to EvlaRo5. The third row has a letter outside ASCII, and
        /// WriteGuestList stores it in code page 1252, so the byte comparisons below catch any
        /// re-encoding by the plug-in.
        /// </summary>
        private const string Guests = "1234567;Ivanov;Ivan;Ivanovich;10\r\n12345;Petrov;Petr;Petrovich;5\r\n777;Leclerc;Zoé;Marie;10\r\n";

        private readonly FtpServer server;
        /// <summary>
        /// Not readonly, since a test may replace it with a front that lacks a discount type.
        /// </summary>
        private InMemoryFront front;

        public JobTests(FtpServer server)
        {
            this.server = server;
            // The host value carries both the scheme and the fixture's port.
            Settings.Default.FtpHost = "ftp://127.0.0.1:" + server.Port;
            Settings.Default.FtpUserName = FtpServer.User;
            Settings.Default.FtpPass = FtpServer.Password;
            Settings.Default.Warehouse = "9";
            Settings.Default.DownloadCustomersTimer = TimeSpan.Zero;
            Settings.Default.Pin = "2580";
            server.WriteGuestList(Guests);
            // CashierPin matches Settings.Default.Pin, so the front's AuthenticateByPin accepts
            // the PIN that the plug-in signs in with.
            front = new InMemoryFront(DataFolder, "EvlaRo10", "EvlaRo5") { CashierPin = "2580" };
        }

        [Fact]
        public void StartDownloadsTheGuestListAndSetsTheButtonsAndSubscriptionsUp()
        {
            // With no cache file the constructor has to fetch the list itself; the timer test
            // below relies on the opposite case.
            File.Delete(PelriRenPlugin.CustomersDbPath);

            new PelriRenPlugin();

            Assert.Equal(File.ReadAllBytes(server.GuestListPath), File.ReadAllBytes(PelriRenPlugin.CustomersDbPath));
            Assert.Equal(3, PelriRenPlugin.CustomersData.Count);
            Assert.Equal("PelriRenPlugin запущен!", front.Messages.Last().Text);
            Assert.Equal(new[] { "EvlaRo: Загрузить гостей", "EvlaRo: Ввод карты" }, front.Buttons);
            // Three in total across the three notifications. The session-opening, session-closing
            // and card-slide tests each need a handler, so this means one handler per
            // notification.
            Assert.Equal(3, front.Subscriptions);
        }

        [Fact]
        public void StartStopsWhenADiscountTypeOrASettingIsMissingOrTheListCannotBeFetched()
        {
            // Only EvlaRo10 exists, so the start is refused with the message about creating
            // discounts.
            front = new InMemoryFront(DataFolder, "EvlaRo10");
            new PelriRenPlugin();
            Assert.Equal("PelriRenPlugin не запущен! Создайте скидки! Подробнее в логе", front.Messages.Last().Text);
            AssertUnloaded();

            front = new InMemoryFront(DataFolder, "EvlaRo10", "EvlaRo5");
            // The front is replaced first, so Messages.Last() can only be this run's message about
            // the missing setting.
            Settings.Default.Warehouse = null;
            new PelriRenPlugin();
            Assert.Equal("PelriRenPlugin не запущен! Заполните конфигурационыый файл!", front.Messages.Last().Text);
            AssertUnloaded();

            front = new InMemoryFront(DataFolder, "EvlaRo10", "EvlaRo5");
            // The cache is deleted and the password is wrong, so the list cannot be fetched. Only
            // the unloaded state is checked here, and the next test's constructor puts the
            // password back.
            File.Delete(PelriRenPlugin.CustomersDbPath);
            Settings.Default.FtpPass = "wrong";
            new PelriRenPlugin();
            AssertUnloaded();
        }

        [Fact]
        public void PluginsMenuButtonDownloadsTheListAgain() =>
            AssertDownloadsAgainOn(() => front.PressButton("EvlaRo: Загрузить гостей"));

        [Fact]
        public void CafeSessionOpeningDownloadsTheListAgain() => AssertDownloadsAgainOn(() => front.OpenCafeSession());

        [Fact]
        public void TimerDownloadsAtOnceThenAtEachInterval()
        {
            // With the cache in place the constructor downloads nothing itself.
            File.Copy(server.GuestListPath, PelriRenPlugin.CustomersDbPath, true);
            // A real interval replaces the zero set by the constructor, so the plug-in starts its
            // timer.
            Settings.Default.DownloadCustomersTimer = TimeSpan.FromSeconds(3);
            var plugin = new PelriRenPlugin();
            try
            {
                // Downloads reads front.Messages while the timer may add to it. The 2500 ms limit
                // checks the first run starts at once, and 8000 ms gives the 3-second interval
                // room for the second run.
                Assert.True(SpinWait.SpinUntil(() => Downloads() == 1, 2500), "no download at once");
                Assert.True(SpinWait.SpinUntil(() => Downloads() == 2, 8000), "no download after the interval");
            }
            finally
            {
                // In finally, so the plug-in's timer is disposed even when an assertion fails.
                plugin.Dispose();
            }
        }

        [Fact]
        public void SlidCardOfAGuestGivesTheOrderTheGuestsDiscount()
        {
            new PelriRenPlugin();
            var order = front.MakeOrder();

            // The track reduces to 12345, as RuleTests shows. That is Petrov Petr with 5, so the
            // card made under the full track gets owner Petr and EvlaRo5.
            Assert.True(front.SlideCard(order, "123456012345"));

            var card = front.SearchDiscountCardByNumber("123456012345");
            Assert.Equal("Petr", card.OwnerName);
            Assert.Equal("EvlaRo5", card.DiscountType.Name);
            // The expected stored value is "yyyy-MM-dd HH:mm;12345;": the time of the slide and
            // the short id, with an empty last field.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d;12345;$", order.ExternalData[PelriRenPlugin.ReportDataExternalDataKey]);
            Assert.Equal("EvlaRo5", Assert.Single(order.Discounts).DiscountType.Name);
            Assert.Equal("Гость добавлен к заказу.", front.Messages.Last().Text);
        }

        [Fact]
        public void SlidCardIsRefusedForASecondGuestAnUnknownIdABadTrackOrAnUnusableCard()
        {
            new PelriRenPlugin();
            var order = front.MakeOrder();
            // Gives this order its one guest; the next slide on the same order must be refused.
            front.SlideCard(order, "777771234567");

            Assert.False(front.SlideCard(order, "12345"));
            AssertLastError("В заказе уже есть гость.");
            Assert.False(front.SlideCard(front.MakeOrder(), "2222222"));
            AssertLastError("Гость не найден в списке.");
            // 12345678 cannot be reduced, so the validator's own notice comes up rather than an
            // error from the plug-in.
            Assert.False(front.SlideCard(front.MakeOrder(), "12345678"));
            Assert.Equal("12345678 - is not valid card. Check card number and try again.", front.Messages.Last().Text);
            // A card already made under 12345, with no discount type, makes the front's
            // AddDiscountByCardNumber throw EntityUsingException. The test expects this error
            // message from it.
            front.CreateDiscountCard("12345", "Petr", null, null);
            Assert.False(front.SlideCard(front.MakeOrder(), "12345"));
            AssertLastError("Скидка не может применяться по номеру карты. Проверьте настройки скидки.");
        }

        [Fact]
        public void TypedCardNumberGoesTheWayOfASlidCard()
        {
            new PelriRenPlugin();
            var order = front.MakeOrder();
            var shown = front.Messages.Count();

            // DialogAnswer is still null, so the dialog counts as cancelled: no message, no
            // discount and no external data follow.
            front.PressButton("EvlaRo: Ввод карты", order);
            Assert.Equal(shown, front.Messages.Count());
            Assert.Empty(order.Discounts);
            Assert.Empty(order.ExternalData);

            front.DialogAnswer = "1234567";
            front.PressButton("EvlaRo: Ввод карты", order);
            Assert.Equal("EvlaRo10", Assert.Single(order.Discounts).DiscountType.Name);
            Assert.Equal("Ivan", front.SearchDiscountCardByNumber("1234567").OwnerName);
        }

        [Fact]
        public void CafeSessionClosingUploadsTheClosedOrdersThatGotTheDiscount()
        {
            new PelriRenPlugin();
            // The report is expected in the server's folder named after Warehouse "9", named by
            // today's date.
            var report = Path.Combine(server.Root, "9", DateTime.Now.ToString("yyyyMMdd") + ".csv");
            File.Delete(report);
            // One order gets a guest but is left open, and one is closed without a guest. Neither
            // may be uploaded, so the first session close writes no report.
            front.SlideCard(front.MakeOrder(), "1234567");
            front.CloseOrder(front.MakeOrder(), 50m);

            front.CloseCafeSession();
            Assert.False(File.Exists(report));

            var order = front.MakeOrder();
            front.SlideCard(order, "1234567");
            front.CloseOrder(order, 123.456m);
            front.CloseCafeSession();
            // 123.456 is expected rounded to two places, 123.46, formatted in the current culture,
            // with the warehouse as the last field and a lone LF at the end. The still-open order
            // from the first session is not in the file.
            Assert.Matches($@"^\d{{4}}-\d\d-\d\d \d\d:\d\d;1234567;{Regex.Escape(123.46m.ToString())};9\n$", File.ReadAllText(report));
        }

        [Fact]
        public void DisposeUnloadsThePlugin()
        {
            // Disposed at once, so the checks below see no buttons and no subscriptions left.
            new PelriRenPlugin().Dispose();

            AssertUnloaded();
            var order = front.MakeOrder();
            // With no handler left, the front's Raise returns its seed false, so the slide counts
            // as not taken.
            Assert.False(front.SlideCard(order, "1234567"));
            Assert.Empty(order.Discounts);
        }

        private void AssertDownloadsAgainOn(Action action)
        {
            new PelriRenPlugin();
            var before = Downloads();
            // A fourth guest is added on the server, so the cache can only match the server copy
            // if the action really fetched the list again.
            server.WriteGuestList(Guests + "7654321;Sidorov;Sidor;Sidorovich;5\r\n");

            action();

            Assert.Equal(before + 1, Downloads());
            Assert.Equal(File.ReadAllBytes(server.GuestListPath), File.ReadAllBytes(PelriRenPlugin.CustomersDbPath));
        }

        /// <summary>
        /// Counts the plug-in's success notices by their exact text.
        /// </summary>
        private int Downloads() => front.Messages.Count(message => message.Text == "Guest info downloaded!");

        private void AssertLastError(string text)
        {
            var message = front.Messages.Last();
            Assert.True(message.IsError);
            Assert.Equal(text, message.Text);
        }

        private void AssertUnloaded()
        {
            Assert.Empty(front.Buttons);
            Assert.Equal(0, front.Subscriptions);
        }
    }
}
