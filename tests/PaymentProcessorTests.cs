/*
 * Drives the certificate payment processor through the calls the front makes, with a cashier
 * object that answers its popups. CollectData asks for the number and holds the certificate. After
 * OnPaymentAdded the payment carries the matching product's price, and the cache maps the order to
 * the certificate and payment item. Pay then confirms the certificate and drops the entry. Further
 * tests cover a refused hold, a missing product, a cancelled popup, replacing a held certificate,
 * and refunds and edits that are refused.
 */
using System;
using LormeDor.Front.Plugins.AllaNor.Cache;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Resto.Front.Api.V6.Data.View;
using Resto.Front.Api.V6.Exceptions;
using Resto.Front.Api.V6.Host;
using Resto.Front.Api.V6.UI;
using Xunit;

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    public class PaymentProcessorTests
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this host is already in
        /// PluginContext when the cache and processor are built. xUnit makes a new instance per
        /// test, so each test gets fresh ones.
        /// </summary>
        private readonly FrontHost _host = Stand.NewHost();
        private readonly Order _order = new Order();
        private readonly PaymentItem _item = new PaymentItem();
        private readonly Cashier _cashier = new Cashier();
        private readonly string _certificate = Stand.NewCertificate();
        private readonly OrderCheckinCache _cache;
        private readonly PaymentProcessor _processor;

        public PaymentProcessorTests()
        {
            _cache = new OrderCheckinCache();
            _processor = new PaymentProcessor(_cache);
            _order.Payments.Add(_item);
            _host.Orders.Add(_order);
            // The article is "ART-" plus the certificate number, the form Stand gives every
            // certificate. The hold's offer therefore names this product, and its price of 500 is
            // what the payment should become.
            _host.Products.Add(new Product { Number = "ART-" + _certificate, Price = 500m });
            // The cashier types the certificate number itself, e.g. 1001 for certificate "1001".
            _cashier.Number = long.Parse(_certificate);
        }

        private void CollectData() => _processor.CollectData(_order.Id, Guid.Empty, null, null, _cashier, null, null);

        /// <summary>
        /// The host is passed where the processor needs the front's operations, so the sum change
        /// lands on _item.Sum.
        /// </summary>
        private void OnPaymentAdded() => _processor.OnPaymentAdded(_order, _item, null, _host, null, _cashier, null, null);

        private void Pay() => _processor.Pay(500m, _order.Id, Guid.Empty, Guid.Empty, null, null, null, _cashier, null, null);

        [Fact]
        public void Certificate_is_held_sets_the_payment_to_the_products_price_and_is_confirmed_on_pay()
        {
            CollectData();
            OnPaymentAdded();
            // 500 comes from the product found by the certificate's article.
            Assert.Equal(500m, _item.Sum);
            Assert.Equal(_certificate, _cache.GetById(_order.Id).OfferId);
            Assert.Equal(_item.Id, _cache.GetById(_order.Id).PaymentItemId);

            Pay();
            Assert.False(_cache.Contains(_order.Id));
            // After Pay the certificate is used, so holding it again reports that state.
            Assert.Equal($"certificate {_certificate} is used", AllaNorApiClient.Hold(_certificate).Error);
        }

        [Fact]
        public void Refused_hold_is_shown_to_the_cashier_and_fails()
        {
            // 999 is outside Stand's numbers 1001 to 1050, so the server calls the certificate
            // unknown, and that text is expected among the cashier's messages.
            _cashier.Number = 999;
            Assert.Throws<PaymentActionFailedException>(() => CollectData());
            Assert.Contains("certificate 999 is unknown", _host.Messages);
        }

        [Fact]
        public void Hold_without_a_product_of_its_article_is_cancelled_and_the_payment_then_fails()
        {
            // With no products the hold itself succeeds, but no article matches it.
            _host.Products.Clear();
            Assert.Throws<PaymentActionFailedException>(() => CollectData());
            Assert.Contains("Не удалось найти продукт с артикулом ART-" + _certificate, _host.Messages);
            // This hold succeeds only because the processor cancelled its own. The test then
            // cancels it to leave the certificate free.
            Assert.Equal("ok", AllaNorApiClient.Hold(_certificate).Status);
            AllaNorApiClient.Cancel(_certificate);

            // No entry reached the cache, so the later steps of the same payment are expected to
            // fail too.
            Assert.Throws<PaymentActionFailedException>(() => OnPaymentAdded());
            Assert.Throws<PaymentActionFailedException>(() => Pay());
        }

        [Fact]
        public void Cashier_cancels_the_number_popup_or_drops_the_guest_already_on_the_order()
        {
            // A null number makes the input popup return null, as when the cashier closes it.
            _cashier.Number = null;
            Assert.Throws<PaymentActionCancelledException>(() => CollectData());

            AllaNorApiClient.Hold(_certificate);
            _cache.Add(_order.Id, new OrderCheckin { OfferId = _certificate });
            // With an entry already on the order, a "no" to the yes/no popup is expected to cancel
            // the payment, drop the entry and free its certificate.
            _cashier.KeepGuest = false;
            Assert.Throws<PaymentActionCancelledException>(() => CollectData());
            Assert.False(_cache.Contains(_order.Id));
            Assert.Equal("ok", AllaNorApiClient.Hold(_certificate).Status);
        }

        [Fact]
        public void Keeping_the_guest_and_holding_another_certificate_cancels_the_earlier_hold()
        {
            CollectData();
            OnPaymentAdded();
            var other = Stand.NewCertificate();
            _host.Products.Add(new Product { Number = "ART-" + other, Price = 700m });
            _cashier.Number = long.Parse(other);
            // A "yes" keeps the guest, and holding the second certificate must cancel the first,
            // so the first can be held again.
            _cashier.KeepGuest = true;
            CollectData();
            OnPaymentAdded();
            Assert.Equal(other, _cache.GetById(_order.Id).OfferId);
            Assert.Equal("ok", AllaNorApiClient.Hold(_certificate).Status);
        }

        [Fact]
        public void Refunds_and_preliminary_payment_edits_are_refused()
        {
            var id = Guid.NewGuid();
            Assert.Throws<InvalidOperationException>(() => _processor.ReturnPayment(1m, id, id, id, null, null, null, null, null, null));
            Assert.Throws<InvalidOperationException>(() => _processor.ReturnPaymentWithoutOrder(1m, id, null, null, null, null, null));
            Assert.Throws<InvalidOperationException>(() => _processor.EmergencyCancelPayment(1m, id, id, id, null, null, null, null, null, null));
            Assert.Throws<OperationCanceledException>(() => _processor.OnPreliminaryPaymentEditing(null, null, null, null, null, null, null, null));
        }

        /// <summary>The front's popups, answered as a cashier would.</summary>
        private class Cashier : IViewManager, INumberInputResult
        {
            /// <summary>The certificate number typed, or null when the popup is cancelled.</summary>
            public long? Number { get; set; }
            public bool KeepGuest { get; set; }
            /// <summary>
            /// The cashier object is also the popup's result. This getter runs only when Number is
            /// set, because ShowInputPopup returns null otherwise.
            /// </summary>
            long INumberInputResult.Number => Number.Value;

            /// <summary>
            /// Every yes/no popup gets the same answer, whatever its title or message.
            /// </summary>
            public bool ShowYesNoPopup(string title, string message) => KeepGuest;

            public IInputResult ShowInputPopup(string title, InputTypes inputType) => Number == null ? null : this;
        }
    }
}
