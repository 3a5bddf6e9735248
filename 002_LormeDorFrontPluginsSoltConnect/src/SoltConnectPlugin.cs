/*
 * Plugin entry point whose constructor creates the single OrderChangedSubscriber that does all the
 * work; Dispose releases it along with everything that subscriber registered.
 */
using System.Reactive.Disposables;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Attributes;

namespace LormeDor.Front.Plugins.SoltConnect
{
    /// <summary>
    /// Плагин интеграции с контроллером электронных очередей Solt
    /// </summary>
    [PluginLicenseModuleId(21015808)]
    public class SoltConnectPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public SoltConnectPlugin()
        {
            _subscriptions.Add(new OrderChangedSubscriber());
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
