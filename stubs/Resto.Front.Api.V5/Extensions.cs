// Stand-in of the POS front's plug-in API (Resto.Front.Api.V5): only what the plug-in calls.
using System;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Api.V5.Extensions
{
    public static class NotificationServiceExtensions
    {
        public static IDisposable SubscribeOnCafeSessionClosing(this INotificationService notifications,
            Action<IReceiptPrinter, IProgressBar> handler)
        {
            return notifications.CafeSessionClosing.Subscribe(e => handler(e.Printer, e.ProgressBar));
        }
    }
}
