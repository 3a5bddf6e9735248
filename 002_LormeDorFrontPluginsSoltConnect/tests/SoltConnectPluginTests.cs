/*
 * Drives SoltConnectPlugin through FrontHost, which each test instance builds in a fresh temp
 * directory that it also makes the working directory, so the plug-in's relative port path resolves
 * to a socat pty link there. Tests that need the SQ100 create the pty pair before the plug-in; the
 * others leave that port absent. Each test announces orders, kitchen orders, button presses or
 * session closing through the host. It then checks far-end frames, the host's Messages and
 * buttons, or the cache file, and a TimeoutException from the far end counts as nothing sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LormeDor.Devices.SQ100.Tests;
using Resto.Front.Api.V5.Data.Kitchen;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Host;
using Xunit;

namespace LormeDor.Front.Plugins.SoltConnect.Tests
{
    /// <summary>
    /// The plug-in behind the licence gate, driven through the stand-in host. One class, so that the
    /// tests, which share PluginContext and the working directory, never run in parallel.
    /// </summary>
    public sealed class SoltConnectPluginTests : IDisposable
    {
        /// <summary>
        /// These must match the plug-in's captions exactly, because PressButton picks the button
        /// with Single and throws on no match or on several.
        /// </summary>
        private const string ReconnectButton = "Переподключить контроллер SQ100";
        private const string TestButton = "Тест контроллера SQ100";

        private readonly FrontHost _host;
        private readonly string _cacheFile;
        private SocatPair _sq100;
        private SoltConnectPlugin _plugin;

        public SoltConnectPluginTests()
        {
            // The settings' Port is COM3, a path relative to the working directory.
            var dir = Directory.CreateTempSubdirectory("soltconnect-").FullName;
            // SetCurrentDirectory is process-wide, so relative paths such as COM3 resolve under
            // dir only from here on.
            Directory.SetCurrentDirectory(dir);
            // The host is built before any plug-in, because its constructor fills PluginContext,
            // replacing the services left there by an earlier test.
            _host = new FrontHost(Path.Combine(dir, "data"));
            _cacheFile = Path.Combine(dir, "data", "ordercache.json");
        }

        private void StartWithController()
        {
            // The pair comes first so that the port exists when the plug-in starts; without it the
            // plug-in reports a failed connection, as the first test shows.
            _sq100 = new SocatPair("COM3", "SQ100");
            _plugin = new SoltConnectPlugin();
        }

        private static KitchenOrder KitchenOrder(IOrder order, int number, params KitchenOrderCookingItemStatus[] items)
        {
            return new KitchenOrder(order.Id, number, items.Select(s => new KitchenOrderItem(s)).ToArray());
        }

        /// <summary>
        /// Polls, rereading the whole file each time, until it exists and passes the condition;
        /// gives false after 5000 ms.
        /// </summary>
        private bool CacheFileIs(Func<string, bool> condition)
        {
            return SpinWait.SpinUntil(() => File.Exists(_cacheFile) && condition(File.ReadAllText(_cacheFile)), 5000);
        }

        /// <summary>
        /// The null checks are needed because tests that never start a plug-in or a pair leave
        /// these fields null; the plug-in is disposed before its pty is torn down.
        /// </summary>
        public void Dispose()
        {
            _plugin?.Dispose();
            _sq100?.Dispose();
        }

        [Fact]
        public void StartWithoutControllerReportsItAndDisposeUndoesTheStart()
        {
            _plugin = new SoltConnectPlugin();
            Assert.Equal(new[] { "Не удалось подключиться к контроллеру SQ100" }, _host.Messages);
            Assert.Equal(new[] { ReconnectButton, TestButton }, _host.ButtonCaptions);

            var order = new Order(Guid.NewGuid(), 42, OrderStatus.New);
            _host.AnnounceOrder(order);
            // A record copy keeps the Id and Number, so the host replaces the stored order and the
            // plug-in sees the same order move to Bill.
            _host.AnnounceOrder(order with { Status = OrderStatus.Bill });
            Assert.Equal("Не удалось послать сообщение на устройство SQ100", _host.Messages.Last());

            _plugin.Dispose();
            _host.AnnounceOrder(order with { Status = OrderStatus.New });
            _host.AnnounceOrder(order with { Status = OrderStatus.Bill });
            // The two messages are the failed connection and the failed send; after Dispose,
            // neither announcement adds another.
            Assert.Equal(2, _host.Messages.Count);
            Assert.Empty(_host.ButtonCaptions);
        }

        [Fact]
        public void BilledOrderShowsItsLastFourDigitsOnce()
        {
            StartWithController();
            var order = new Order(Guid.NewGuid(), 42, OrderStatus.New);
            _host.AnnounceOrder(order);
            _host.AnnounceOrder(order with { Status = OrderStatus.Bill });
            // Bytes 2 to 11 hold the three fields, with 42 zero-padded as 0042.
            Assert.Equal("1234" + "0042" + "00", Encoding.ASCII.GetString(_sq100.ReadFrame(), 2, 10));

            _host.AnnounceOrder(order with { Status = OrderStatus.Bill });
            // A repeated Bill for the same order sends no second frame.
            Assert.Throws<TimeoutException>(() => _sq100.ReadFrame());

            var large = new Order(Guid.NewGuid(), 123456, OrderStatus.New);
            _host.AnnounceOrder(large);
            _host.AnnounceOrder(large with { Status = OrderStatus.Bill });
            // 123456 is shown as 3456, its last four digits.
            Assert.Equal("3456", _sq100.ReadDisplay());
        }

        [Fact]
        public void CookedKitchenOrderOfABilledOrderIsCalledOnce()
        {
            StartWithController();
            var order = new Order(Guid.NewGuid(), 42, OrderStatus.New);
            var cooked = KitchenOrder(order, 7, KitchenOrderCookingItemStatus.Cooked, KitchenOrderCookingItemStatus.Served);
            _host.AnnounceOrder(order);
            _host.AnnounceKitchenOrder(cooked);
            Assert.Throws<TimeoutException>(() => _sq100.ReadFrame());

            _host.AnnounceOrder(order with { Status = OrderStatus.Bill });
            Assert.Equal("0042", _sq100.ReadDisplay());
            _host.AnnounceKitchenOrder(KitchenOrder(order, 7, KitchenOrderCookingItemStatus.Cooked, KitchenOrderCookingItemStatus.Cooking));
            // One item still Cooking keeps the kitchen order from being called.
            Assert.Throws<TimeoutException>(() => _sq100.ReadFrame());

            _host.AnnounceKitchenOrder(cooked);
            // With every item Cooked or Served, kitchen number 7 shows as 0007; the repeat that
            // follows sends nothing.
            Assert.Equal("0007", _sq100.ReadDisplay());
            _host.AnnounceKitchenOrder(cooked);
            Assert.Throws<TimeoutException>(() => _sq100.ReadFrame());
        }

        [Fact]
        public void OrderCacheIsKeptInTheDataFolderUntilTheCafeSessionCloses()
        {
            StartWithController();
            var order = new Order(Guid.NewGuid(), 42, OrderStatus.New);
            _host.AnnounceOrder(order);
            Assert.True(CacheFileIs(text => text.Contains(order.Id.ToString())));

            _plugin.Dispose();
            // Restarts the plug-in; the Bill that follows must still reach the display.
            _plugin = new SoltConnectPlugin();
            _host.AnnounceOrder(order with { Status = OrderStatus.Bill });
            Assert.Equal("0042", _sq100.ReadDisplay());

            var other = new Order(Guid.NewGuid(), 7, OrderStatus.New);
            _host.AnnounceOrder(other);
            _host.AnnounceOrder(order with { Status = OrderStatus.Deleted });
            Assert.True(CacheFileIs(text => text.Contains(other.Id.ToString()) && !text.Contains(order.Id.ToString())));

            _host.CloseCafeSession();
            // Checked without polling, so the file must be gone by the time CloseCafeSession
            // returns; Subject.OnNext runs its subscribers on the calling thread.
            Assert.False(File.Exists(_cacheFile));
            _host.AnnounceOrder(other with { Status = OrderStatus.Bill });
            Assert.Throws<TimeoutException>(() => _sq100.ReadFrame());
        }

        [Fact]
        public void TestButtonScrollsXell0AcrossTheDisplay()
        {
            StartWithController();
            _host.PressButton(TestButton);

            // Eleven frames are read one by one, and each Read waits at most 1000 ms, so the
            // plug-in's gap between frames must stay under that.
            var shown = Enumerable.Range(0, 11).Select(_ => _sq100.ReadDisplay()).ToArray();
            // The first ten are the four-character windows at offsets 0 to 9 of XELL0 with four
            // spaces on each side, so offset 4 gives XELL and offset 5 gives ELL0; the last frame
            // is 0000.
            Assert.Equal(new[] { "    ", "   X", "  XE", " XEL", "XELL", "ELL0", "LL0 ", "L0  ", "0   ", "    ", "0000" },
                shown);
        }

        [Fact]
        public void ReconnectWithoutSerialPortsWarns()
        {
            _plugin = new SoltConnectPlugin();
            _host.PressButton(ReconnectButton);
            // Last is used because the failed-connection message from the start comes first.
            Assert.Equal("Не найдено доступных портов", _host.Messages.Last());
        }
    }
}
