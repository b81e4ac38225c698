/*
 * Checks that the order observer settles a cached certificate when its order changes. A deleted
 * order, or a closed one that lacks the recorded payment item, cancels the hold. A closed order
 * that holds the item confirms it. In all three cases the entry leaves the cache.
 */
using System;
using LormeDor.Front.Plugins.AllaNor.Cache;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Host;
using Xunit;

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    public class ObserverTests
    {
        [Theory]
        [InlineData(OrderStatus.Deleted, false, false)]
        [InlineData(OrderStatus.Closed, false, false)]
        [InlineData(OrderStatus.Closed, true, true)]
        public void Changed_order_confirms_or_cancels_its_certificate_and_loses_its_entry(OrderStatus status, bool paid, bool confirmed)
        {
            var host = Stand.NewHost();
            var cache = new OrderCheckinCache();
            var processor = new PaymentProcessor(cache);
            // The event is raised inside the using block, while the observer is alive.
            using (new Observer(cache, ref processor))
            {
                var certificate = Stand.NewCertificate();
                AllaNorApiClient.Hold(certificate);
                var order = new Order { Status = status };
                var item = new PaymentItem();
                if (paid) order.Payments.Add(item);
                cache.Add(order.Id, new OrderCheckin { OfferId = certificate, PaymentItemId = item.Id });

                host.RaiseOrderChanged(order);
                Assert.False(cache.Contains(order.Id));
                // Holding again reports "is used" only after a confirm; after a cancel the
                // certificate is free, so the hold succeeds and its error is null.
                Assert.Equal(confirmed ? $"certificate {certificate} is used" : null, AllaNorApiClient.Hold(certificate).Error);
            }
        }
    }
}
