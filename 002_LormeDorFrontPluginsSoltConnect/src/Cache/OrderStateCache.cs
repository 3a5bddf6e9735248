/*
 * Keeps a map from order id to the last seen order status and mirrors it to a JSON file in the
 * plugin's data storage directory, so the map survives a restart. The constructor reloads the file
 * if it exists and subscribes to cafe session closing, which empties the map and deletes the file.
 * Add, Update and Delete each rewrite the whole map to disk through a SerialQueue. Those writes
 * run off the calling thread but in the order they were queued. Dispose only drops the
 * session-closing subscription.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using Newtonsoft.Json;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Extensions;
using Resto.Front.Api.V5.UI;

namespace LormeDor.Front.Plugins.SoltConnect.Cache
{
    public class OrderStateCache : IDisposable
    {
        private const string FileName = "ordercache.json";

        private readonly IDisposable _subscription;
        /// <summary>
        /// Resolved once per instance; the load in the constructor and every queued write use this
        /// path.
        /// </summary>
        private readonly string _cacheFilePath =
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);

        /// <summary>
        /// Starts empty, and the constructor replaces it with the loaded map, so a missing or
        /// unreadable file leaves an empty cache.
        /// </summary>
        private readonly IDictionary<Guid, OrderStatus> _dictionary =
            new ConcurrentDictionary<Guid, OrderStatus>();

        private readonly SerialQueue queue = new SerialQueue();

        public OrderStateCache()
        {
            PluginContext.Log.Info("OrderStateCache constructed");

            if (File.Exists(_cacheFilePath))
            {
                PluginContext.Log.Info($"Загрузка кэша карт из файла {_cacheFilePath}...");

                try
                {
                    var orders = JsonConvert.DeserializeObject<Dictionary<Guid, OrderStatus>>(File.ReadAllText(_cacheFilePath));
                    _dictionary = new ConcurrentDictionary<Guid, OrderStatus>(orders);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"Не удалось загрузить кэш из файла {_cacheFilePath}", e);
                }

                // Logs whatever the map holds after loading, one line per order; after a failed
                // load this logs nothing.
                foreach (var entry in _dictionary)
                {
                    PluginContext.Log.Info($"{entry.Key} - {entry.Value} ");
                }
            }

            _subscription = PluginContext.Notifications
                .SubscribeOnCafeSessionClosing(ClearOnCafeClosing);

            PluginContext.Log.Info("OrderStateCache constructed");
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }

        #region Public methods

        public bool Contains(Guid orderId)
        {
            return _dictionary.ContainsKey(orderId);
        }

        /// <summary>
        /// Dictionary Add throws on a duplicate key, so this is reached only through AddOrUpdate
        /// after Contains returned false.
        /// </summary>
        private void Add(Guid orderId, OrderStatus status)
        {
            _dictionary.Add(orderId, status);
            SerializeCacheToFileAsync();
        }

        private void Update(Guid orderId, OrderStatus status)
        {
            _dictionary[orderId] = status;
            SerializeCacheToFileAsync();
        }

        public void AddOrUpdate(Guid orderId, OrderStatus status)
        {
            if (Contains(orderId))
            {
                Update(orderId, status);
            }
            else Add(orderId, status);
        }

        public void Delete(Guid orderId)
        {
            if (!Contains(orderId))
            {
                // Callers are expected to check Contains first, as OnOrderChanged and
                // OnKitchenOrderChanged both do.
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            _dictionary.Remove(orderId);
            SerializeCacheToFileAsync();
        }

        public OrderStatus GetById(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            return _dictionary[orderId];
        }

        public bool TryGetById(Guid orderId, out OrderStatus status)
        {
            return _dictionary.TryGetValue(orderId, out status);
        }

        #endregion

        #region Private methods
        
        private void ClearOnCafeClosing(IReceiptPrinter printer, IProgressBar bar)
        {
            PluginContext.Log.Info("Удаление кэш файла.");
            Clear();
        }

        /// <summary>
        /// Runs directly on the notification call rather than through the queue, and deletes the
        /// file outright instead of rewriting it empty.
        /// </summary>
        private void Clear()
        {
            _dictionary.Clear();
            File.Delete(_cacheFilePath);
        }

        private void SerializeCacheToFileAsync()
        {
            // The live dictionary is serialized when the queued action runs, not when it is
            // queued, so each write saves the map as it stands at that moment.
            queue.Enqueue(() =>
            {
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_dictionary));
            });
        }

        #endregion
    }
}
