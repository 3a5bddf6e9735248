/*
 * Drives an SQ100 queue display from order events. It records each order's status in an
 * OrderStateCache and sends a REGISTER number when an order moves into Bill. It sends a CALL
 * number when all of the order's kitchen items are cooked, then forgets the order. Both numbers
 * are reduced to four digits by ToSoltNumber and sent with the Txid and Gpid settings. Two buttons
 * let staff pick another serial port or run a scrolling display test. Dispose closes the
 * controller, then releases the cache, buttons and subscriptions held in one CompositeDisposable.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using LormeDor.Devices.SQ100;
using LormeDor.Front.Plugins.SoltConnect.Cache;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Kitchen;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.UI;
using LormeDor.Front.Plugins.SoltConnect.Properties;

namespace LormeDor.Front.Plugins.SoltConnect
{
    internal class OrderChangedSubscriber : IDisposable
    {
        private OrderStateCache _cache;
        private SoltController _controller;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        /// <summary>
        /// Read once at construction, so changed settings take effect only for a new subscriber.
        /// </summary>
        private readonly string TXID = Settings.Default.Txid;
        private readonly string GPID = Settings.Default.Gpid;

        public OrderChangedSubscriber()
        {
            try
            {
                // A failed connection is only reported, and construction continues so the buttons
                // still appear and a port can be chosen later with ReconnectController.
                _controller = new SoltController(Settings.Default.Port);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось подключиться к контроллеру SQ100", "Solt Control Plugin");
                PluginContext.Log.Error(
                    "Got error while initiating SQ100 Controller", e);
            }

            _subscriptions.Add(PluginContext.Integration.AddButton(new Button(
                "Переподключить контроллер SQ100", ReconnectController)));

            _subscriptions.Add(PluginContext.Integration.AddButton(new Button(
                "Тест контроллера SQ100", TestController)));

            _cache = new OrderStateCache();
            _subscriptions.Add(_cache);

            var orderChangedDisposable = PluginContext.Notifications
                .OrderChanged
                .Subscribe(OnOrderChanged);

            var kitchenOrderChangedDisposable = PluginContext.Notifications
                .KitchenOrderChanged
                .Subscribe(OnKitchenOrderChanged);

            _subscriptions.Add(orderChangedDisposable);
            _subscriptions.Add(kitchenOrderChangedDisposable);
        }

        private void OnOrderChanged(IOrder order)
        {
            // A deleted order is dropped from the cache, so a later kitchen change for it sends
            // nothing.
            if (order.Status == OrderStatus.Deleted)
            {
                if (_cache.Contains(order.Id))
                {
                    _cache.Delete(order.Id);
                }
            }
            else
            {
                // The first event for an order only records its status, so an order first seen
                // already in Bill is not registered on the display.
                if (!_cache.Contains(order.Id))
                {
                    _cache.AddOrUpdate(order.Id, order.Status);
                }else if (_cache.GetById(order.Id) != order.Status)
                {
                    _cache.AddOrUpdate(order.Id, order.Status);

                    // Only a change into Bill from a different cached status sends REGISTER;
                    // repeated Bill events compare equal and are skipped.
                    if (order.Status == OrderStatus.Bill)
                    {
                        var soltOrderNumber = ToSoltNumber(order.Number);
                        PluginContext.Log.Info("REGISTER " + soltOrderNumber);

                        try
                        {
                            _controller.SendData(TXID, soltOrderNumber, GPID);
                        }
                        catch (Exception e)
                        {
                            PluginContext.Operations.AddErrorMessage("Не удалось послать сообщение на устройство SQ100", "Solt Control Plugin");
                            PluginContext.Log.Error("Something went wrong", e);
                        }
                    }
                }
            }
        }

        private void OnKitchenOrderChanged(IKitchenOrder order)
        {
            var originalOrder = PluginContext.Operations.GetOrderById(order.BaseOrderId);
            if (originalOrder == null) return;

            if (_cache.Contains(originalOrder.Id))
            {
                // The call goes out only for orders that are still cached, meaning seen and not
                // yet called, and that have reached Bill or Closed.
                if (originalOrder.Status == OrderStatus.Bill ||
                    originalOrder.Status == OrderStatus.Closed)
                {
                    // Relies on the enum order of KitchenOrderCookingItemStatus, treating Cooked
                    // and every later value as ready; a kitchen order with no items also passes.
                    if (order.Items.All(p => p.ProcessingStatus >= KitchenOrderCookingItemStatus.Cooked))
                    {
                        // Uses the kitchen order's own number, not the base order's number used
                        // for REGISTER.
                        var soltOrderNumber = ToSoltNumber(order.Number);
                        PluginContext.Log.Info("CALL " + soltOrderNumber);

                        try
                        {
                            _controller.SendData(TXID, soltOrderNumber, GPID);
                        }
                        catch (Exception e)
                        {
                            PluginContext.Operations.AddErrorMessage("Не удалось послать сообщение на устройство SQ100", "Solt Control Plugin");
                            PluginContext.Log.Error("Something went wrong", e);
                        }

                        // Removed after the send attempt even when it failed, so each order
                        // triggers CALL at most once.
                        _cache.Delete(order.BaseOrderId);
                    }
                }
            }
        }

        private void ReconnectController(IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar)
        {
            var portNames = SerialPort.GetPortNames();

            if (portNames.Length == 0)
            {
                PluginContext.Operations.AddWarningMessage("Не найдено доступных портов", "Solt Control Plugin");
                return;
            }

            var index = viewManager.ShowChooserPopup(
                "Выберите порт контроллера", portNames.ToList(),
                -1, ButtonWidth.Middle);

            // An index of -1 leaves the current controller untouched.
            if (index == -1) return;

            try
            {
                _controller?.Dispose();
                _controller = new SoltController(portNames[index]);
                
                PluginContext.Operations.AddNotificationMessage("Соединение установлено", "Solt Control Plugin");
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось подключиться к контроллеру SQ100", "Solt Control Plugin");
                PluginContext.Log.Error("Got error while initiating SQ100 Controller", e);
            }
        }
        
        private void TestController(IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar)
        {
            try
            {
                const string testString = "    XELL0    ";
                // The 13-character string gives ten 4-character windows, i from 0 to 9, shown 700
                // ms apart so the text scrolls across the display. The handler blocks for about
                // 7.7 seconds in all.
                for (var i = 0; i <= testString.Length - 4; i++)
                {
                    var value = testString.Substring(i, 4);
                    _controller.SendData(TXID, value, GPID);
                    Thread.Sleep(700);
                }

                Thread.Sleep(700);
                // Ends the test by showing 0000.
                _controller.SendData(TXID, "0000", GPID);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось послать сообщение на устройство SQ100", "Solt Control Plugin");
                PluginContext.Log.Error("Something went wrong", e);
            }
        }

        public void Dispose()
        {
            _controller?.Dispose();
            _subscriptions.Dispose();
        }

        private string ToSoltNumber(int orderNumber)
        {
            var number = orderNumber.ToString();
            // Longer numbers keep their last four digits: 12345 becomes 2345.
            if (number.Length > 4)
            {
                return number.Substring(number.Length - 4, 4);
            }

            string result = string.Empty;

            // Shorter numbers are left-padded with zeros: 7 gets three zeros and becomes 0007,
            // while 1234 is returned unchanged.
            for (int i = 4 - number.Length; i > 0; i--)
            {
                result += "0";
            }

            result += number;

            return result;
        }
    }
}
