/*
 * Runs the whole plug-in on the in-memory front host: its construction, an order-deletion event
 * and its disposal. A log that records messages instead of printing them is used to observe each
 * step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Host;
using Xunit;

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    public class AllaNorPluginTests
    {
        [Fact]
        public void Plugin_logs_the_licence_refusal_watches_orders_and_logs_out_on_dispose()
        {
            var host = Stand.NewHost();
            var log = new RecordingLog();
            // Set after NewHost, because Start replaces PluginContext.Log with a console log.
            PluginContext.Log = log;
            var certificate = Stand.NewCertificate();
            AllaNorApiClient.Hold(certificate);
            var orderId = Guid.NewGuid();
            // Seeds the plug-in's cache file before construction with one entry, the new order id
            // mapped to an object whose OfferId is the held certificate.
            File.WriteAllText(Path.Combine(host.GetDataStorageDirectoryPath(), "checkincache.json"), $"{{\"{orderId}\":{{\"OfferId\":\"{certificate}\"}}}}");

            var plugin = new AllaNorPlugin();
            // The front host always refuses the payment system, and the plug-in is expected to log
            // that refusal rather than throw.
            Assert.Contains(log.Errors, e => e.Contains("licence"));
            host.RaiseOrderChanged(new Order { Id = orderId, Status = OrderStatus.Deleted });
            // Holding succeeds again only if the deletion made the plug-in cancel the certificate
            // from its seeded entry.
            Assert.Equal("ok", AllaNorApiClient.Hold(certificate).Status);

            plugin.Dispose();
            Assert.Contains("Logout Success", log.Infos);
        }

        private class RecordingLog : ILog
        {
            public List<string> Errors { get; } = new List<string>();
            public List<string> Infos { get; } = new List<string>();

            public void Info(string message) => Infos.Add(message);

            public void Error(string message) => Errors.Add(message);

            public void Error(string message, Exception exception) => Errors.Add(message);
        }
    }
}
