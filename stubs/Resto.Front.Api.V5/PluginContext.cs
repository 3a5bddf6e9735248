// Stand-in of the POS front's plug-in API (Resto.Front.Api.V5): only what the plug-in calls.
// The host fills PluginContext before it creates the plug-in.
using System;
using Resto.Front.Api.V5.Data.Kitchen;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Api.V5
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        void AddErrorMessage(string message, string source);
        void AddWarningMessage(string message, string source);
        void AddNotificationMessage(string message, string source);
        IOrder GetOrderById(Guid orderId);
    }

    public interface INotificationService
    {
        IObservable<IOrder> OrderChanged { get; }
        IObservable<IKitchenOrder> KitchenOrderChanged { get; }
        IObservable<(IReceiptPrinter Printer, IProgressBar ProgressBar)> CafeSessionClosing { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
        IDisposable AddButton(Button button);
    }
}
