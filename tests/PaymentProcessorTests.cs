using System;
using LormeDor.Front.Plugins.AllaNor.Cache;
using Xunit;

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    public class PaymentProcessorTests
    {
        [Fact]
        public void Refunds_and_preliminary_payment_edits_are_refused()
        {
            Stand.NewHost();
            using (var cache = new OrderCheckinCache())
            {
                var processor = new PaymentProcessor(cache);
                var id = Guid.NewGuid();
                Assert.Throws<InvalidOperationException>(() => processor.ReturnPayment(1m, id, id, id, null, null, null, null, null, null));
                Assert.Throws<InvalidOperationException>(() => processor.ReturnPaymentWithoutOrder(1m, id, null, null, null, null, null));
                Assert.Throws<InvalidOperationException>(() => processor.EmergencyCancelPayment(1m, id, id, id, null, null, null, null, null, null));
                Assert.Throws<OperationCanceledException>(() => processor.OnPreliminaryPaymentEditing(null, null, null, null, null, null, null, null));
            }
        }
    }
}
