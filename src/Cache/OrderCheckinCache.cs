/*
 * Keeps per-order checkin records in memory, keyed by order id, and mirrors them to a JSON file in
 * the plugin data directory. The constructor reloads that file if it exists and subscribes to cafe
 * session closing, which empties the records and deletes the file; Dispose ends that subscription.
 * After each Add, Update or Delete, a write is queued on a SerialQueue, so file writes run one at
 * a time off the caller's thread. Each write saves the dictionary as it stands when the write
 * runs. Add expects the key to be absent; Update, Delete and GetById expect it to be present and
 * throw ArgumentException otherwise, while TryGetById never throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reactive.Disposables;
using Newtonsoft.Json;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Extensions;

namespace LormeDor.Front.Plugins.AllaNor.Cache
{
    public class OrderCheckinCache : IDisposable
    {
        private const string FileName = @"checkincache.json";

        private readonly IDisposable _subscription;
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);
        /// <summary>
        /// This empty dictionary is kept only when no cache file exists; otherwise the constructor
        /// replaces it with the loaded contents.
        /// </summary>
        private readonly IDictionary<Guid, OrderCheckin> _dictionary = new ConcurrentDictionary<Guid, OrderCheckin>();
        /// <summary>
        /// Each queued write starts after the previous one finishes, so file writes never run at
        /// the same time.
        /// </summary>
        private readonly SerialQueue queue = new SerialQueue();

        public OrderCheckinCache()
        {
            if (File.Exists(_cacheFilePath))
            {
                PluginContext.Log.Info($"Loading checking cache from file {_cacheFilePath}...");
                // A malformed file, or an empty one or one holding only "null", starts an empty cache.
                Dictionary<Guid, OrderCheckin> savedCheckins = null;
                try
                {
                    savedCheckins = JsonConvert.DeserializeObject<Dictionary<Guid, OrderCheckin>>(File.ReadAllText(_cacheFilePath));
                }
                catch (JsonException ex)
                {
                    // Only JSON parse errors are caught here; an I/O error from reading the file
                    // propagates out of the constructor.
                    PluginContext.Log.Error($"Could not read checkin cache file {_cacheFilePath}", ex);
                }
                // A null result, from a failed parse or a file holding "null", falls back to an
                // empty dictionary, so the cache always starts with a usable instance.
                _dictionary = new ConcurrentDictionary<Guid, OrderCheckin>(savedCheckins ?? new Dictionary<Guid, OrderCheckin>());
                foreach (var entry in _dictionary)
                {
                    PluginContext.Log.Info($"Order Id : {entry.Key} Payment Id : {entry.Value.PaymentItemId} Offer Id : {entry.Value.OfferId}");
                }
            }

            // The handler ignores the printer and progress bar it receives and only clears the
            // cache.
            _subscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(ClearOnCafeClosing);

            PluginContext.Log.Info("OrderCheckinCache constructed");
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }

        public bool Contains(Guid orderId)
        {
            return _dictionary.ContainsKey(orderId);
        }

        public void Add(Guid orderId, OrderCheckin checkin)
        {
            if (Contains(orderId))
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} already exists in cache.");
            _dictionary.Add(orderId, checkin);
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"Offer {checkin.OfferId} was added to Order {orderId}");
        }

        public void Update(Guid orderId, OrderCheckin checkin)
        {
            if (!Contains(orderId))
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            // The indexer replaces the stored checkin; the key was checked to exist just above.
            _dictionary[orderId] = checkin;
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"Order {orderId} checkin was changed.");
        }

        public void Delete(Guid orderId)
        {
            if (!Contains(orderId))
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            _dictionary.Remove(orderId);
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"Clearing checkin info of Order {orderId}.");
        }

        public OrderCheckin GetById(Guid orderId)
        {
            if (!Contains(orderId))
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            return _dictionary[orderId];
        }

        public bool TryGetById(Guid orderId, out OrderCheckin info)
        {
            return _dictionary.TryGetValue(orderId, out info);
        }

        public void AddOrUpdate(Guid orderId, OrderCheckin checkin)
        {
            // Only this entry point rejects a null checkin. Add and Update store whatever they are
            // given.
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));
            if (Contains(orderId))
            {
                Update(orderId, checkin);
            }
            else
            {
                Add(orderId, checkin);
            }
        }

        private void ClearOnCafeClosing(IReceiptPrinter printer, Resto.Front.Api.V6.UI.IProgressBar bar)
        {
            PluginContext.Log.Info("Clearing cache (cafe session closing).");
            Clear();
        }

        private void Clear()
        {
            _dictionary.Clear();
            // File.Delete does not throw when the file is already absent, so clearing works even
            // if nothing was ever written.
            File.Delete(_cacheFilePath);
        }

        private void SerializeCacheToFileAsync()
        {
            // The returned task is not awaited, so callers return before the file is written.
            queue.Enqueue(() =>
            {
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_dictionary));
            });
        }
    }
}
