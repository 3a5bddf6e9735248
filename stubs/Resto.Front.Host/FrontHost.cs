// Stand-in of the POS front host: the services behind PluginContext, doing the host's work in
// memory and on the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Kitchen;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Host
{
    public record Order(Guid Id, int Number, OrderStatus Status) : IOrder;

    public record KitchenOrder(Guid BaseOrderId, int Number, IReadOnlyList<IKitchenOrderCookingItem> Items)
        : IKitchenOrder;

    public record KitchenOrderItem(KitchenOrderCookingItemStatus ProcessingStatus) : IKitchenOrderCookingItem;

    public class FrontHost : ILog, IOperationService, INotificationService, IIntegrationService,
        IViewManager, IReceiptPrinter, IProgressBar
    {
        private readonly string _dataStorageDirectory;
        private readonly Dictionary<Guid, IOrder> _orders = new Dictionary<Guid, IOrder>();
        private readonly List<Button> _buttons = new List<Button>();
        private readonly Subject<IOrder> _orderChanged = new Subject<IOrder>();
        private readonly Subject<IKitchenOrder> _kitchenOrderChanged = new Subject<IKitchenOrder>();
        private readonly Subject<(IReceiptPrinter, IProgressBar)> _cafeSessionClosing =
            new Subject<(IReceiptPrinter, IProgressBar)>();

        /// <summary>Fills PluginContext with this host's services.</summary>
        public FrontHost(string dataStorageDirectory)
        {
            _dataStorageDirectory = Directory.CreateDirectory(dataStorageDirectory).FullName;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        /// <summary>The messages given to the operator, in the order given.</summary>
        public List<string> Messages { get; } = new List<string>();

        public IEnumerable<string> ButtonCaptions => _buttons.Select(b => b.Caption);

        public void AnnounceOrder(IOrder order)
        {
            _orders[order.Id] = order;
            _orderChanged.OnNext(order);
        }

        public void AnnounceKitchenOrder(IKitchenOrder order)
        {
            _kitchenOrderChanged.OnNext(order);
        }

        public void CloseCafeSession()
        {
            _cafeSessionClosing.OnNext((this, this));
        }

        public void PressButton(string caption)
        {
            _buttons.Single(b => b.Caption == caption).Callback(this, this, this);
        }

        public void Info(string message)
        {
            Console.WriteLine($"INFO {message}");
        }

        public void Error(string message, Exception exception)
        {
            Console.WriteLine($"ERROR {message}: {exception}");
        }

        public void AddErrorMessage(string message, string source)
        {
            AddMessage(message, source);
        }

        public void AddWarningMessage(string message, string source)
        {
            AddMessage(message, source);
        }

        public void AddNotificationMessage(string message, string source)
        {
            AddMessage(message, source);
        }

        /// <summary>
        /// Errors, warnings and notifications all land alike in Messages and on the console, so the
        /// kind is dropped in this stub, while the front takes them as three separate calls.
        /// </summary>
        private void AddMessage(string message, string source)
        {
            Console.WriteLine($"[{source}] {message}");
            Messages.Add(message);
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return _orders.TryGetValue(orderId, out var order) ? order : null;
        }

        public IObservable<IOrder> OrderChanged => _orderChanged;

        public IObservable<IKitchenOrder> KitchenOrderChanged => _kitchenOrderChanged;

        public IObservable<(IReceiptPrinter Printer, IProgressBar ProgressBar)> CafeSessionClosing => _cafeSessionClosing;

        public string GetDataStorageDirectoryPath()
        {
            return _dataStorageDirectory;
        }

        public IDisposable AddButton(Button button)
        {
            _buttons.Add(button);
            return Disposable.Create(() => _buttons.Remove(button));
        }

        /// <summary>
        /// The choice is read from the console as a 1-based number instead of from a popup; an
        /// empty, non-numeric or out-of-range line gives -1.
        /// </summary>
        public int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth)
        {
            Console.WriteLine(title);
            for (var i = 0; i < items.Count; i++)
            {
                Console.WriteLine($"{i + 1}. {items[i]}");
            }

            return int.TryParse(Console.ReadLine(), out var choice) && choice >= 1 && choice <= items.Count
                ? choice - 1
                : -1;
        }
    }
}
