/*
 * Cached per-order record linking a remote offer to a payment item and a product.
 */
using System;

namespace LormeDor.Front.Plugins.AllaNor.Cache
{
    public class OrderCheckin
    {
        public string OfferId { get; set; }
        public Guid PaymentItemId { get; set; }
        public Guid ProductId { get; set; }
    }
}
