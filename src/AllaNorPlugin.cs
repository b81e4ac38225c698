/*
 * Plugin entry point that builds one check-in cache, shares it between the payment processor and
 * the order observer, registers the processor as an external payment system, and collects every
 * disposable in a list. Teardown logs out of the remote API first and then disposes the list in
 * the order the items were added.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.AllaNor.Cache;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Attributes;
using Resto.Front.Api.V6.Exceptions;

namespace LormeDor.Front.Plugins.AllaNor
{
    [PluginLicenseModuleId(21016318)] // ID модуля в MerchantAPI
    public class AllaNorPlugin : IFrontPlugin
    {
        public AllaNorPlugin()
        {
            PluginContext.Log.Info("Initializing AllaNor Plugin");
            // The list must exist before anything is added to it; Dispose walks it in insertion
            // order, so the cache is released before the payment registration and the observer.
            _subscriptions = new List<IDisposable>();
            
            _checkinCache = new OrderCheckinCache();
            _subscriptions.Add(_checkinCache);
            
            _paymentProcessor = new PaymentProcessor(_checkinCache);
            try
            {
                _subscriptions.Add(
                    PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor));
            }
            catch (LicenseRestrictionException ex)
            {
                // A failed registration is only logged and construction goes on, so the observer
                // is still created and subscribed even when the payment system could not be
                // registered.
                PluginContext.Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
            
            _orderObserver = new Observer(_checkinCache, ref _paymentProcessor);
            _subscriptions.Add(_orderObserver);

            PluginContext.Log.Info("AlveVel Plugin is initialized");
        }

        #region IDisposable

        public void Dispose()
        {
            AllaNorApiClient.Logout();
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
        #endregion
        
        #region Subscriptions
        private readonly List<IDisposable> _subscriptions;
        private readonly OrderCheckinCache _checkinCache;
        private readonly PaymentProcessor _paymentProcessor;
        private readonly Observer _orderObserver;
        #endregion
    }
}
