/*
 * Watches order changes and settles the remote offer of any order that has a cached check-in. A
 * deleted order cancels the offer, and a closed order confirms or cancels it depending on whether
 * the recorded payment item is still on the order. In each of these cases the cache entry is
 * removed afterwards. The single OrderChanged subscription is kept in a list so that Dispose can
 * release it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.AllaNor.Cache;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Orders;

namespace LormeDor.Front.Plugins.AllaNor
{
    internal class Observer : IDisposable
    {
        private readonly List<IDisposable> _subscriptions;
        private readonly OrderCheckinCache _checkinCache;
        private readonly PaymentProcessor _processor;
        
        public Observer(
            OrderCheckinCache checkinCache, 
            ref PaymentProcessor paymentProcessor)
        {
            PluginContext.Log.Info("Initializing Observer");
            _subscriptions = new List<IDisposable>();
            _checkinCache = checkinCache;
            _processor = paymentProcessor;
            
            var orderSubscription = PluginContext.Notifications.OrderChanged.Subscribe(OnOrderChanged);
            _subscriptions.Add(orderSubscription);
            
            PluginContext.Log.Info("Observer is initialized");
        }
        
        public void OnOrderChanged(Resto.Front.Api.V6.Data.Common.EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                IOrder order = args.Entity;
                // Orders without a cached check-in are ignored. Statuses other than Deleted and
                // Closed leave the entry in place for a later change event.
                if (_checkinCache.Contains(order.Id))
                {
                    var checkin = _checkinCache.GetById(order.Id);
                    if (order.Status == OrderStatus.Deleted)
                    {
                        PluginContext.Log.Info("Order was deleted, canceling offer");
                        AllaNorApiClient.Cancel(checkin.OfferId);
                        _checkinCache.Delete(order.Id);
                    }
                    else if (order.Status == OrderStatus.Closed)
                    {
                        // payment was deleted / order changed after payment
                        if (order.Payments.All(p => p.Id != checkin.PaymentItemId))
                        {
                            // All returns true when no payment keeps the recorded id. For example,
                            // cached id X with payments [Y] cancels, [X, Y] confirms, and an order
                            // with no payments at all cancels.
                            PluginContext.Log.Info("Order was closed, payment was deleted, canceling offer");
                            AllaNorApiClient.Cancel(checkin.OfferId);
                        }
                        else
                        {
                            PluginContext.Log.Info("Order was closed, payment was confirmed, confirming offer");
                            AllaNorApiClient.Confirm(checkin.OfferId);
                        }
                        _checkinCache.Delete(order.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a failed remote call, is logged and swallowed here.
                // If Cancel or Confirm throws, the Delete after it is skipped, so the entry stays
                // cached.
                PluginContext.Log.Error("Got Error in OrderChanged Subscriber", ex);
            }
        }
        
        public void Dispose()
        {
            foreach (var item in this._subscriptions)
            {
                try
                {
                    PluginContext.Log.Info($"Trying to dispose {item.GetType()}");
                    item.Dispose();
                    PluginContext.Log.Info($"{item.GetType()} disposed");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Got error while disposing {item.GetType()}", ex);
                }
            }
        }
    }
}
