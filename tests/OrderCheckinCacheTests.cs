/*
 * Checks the order check-in cache kept in checkincache.json in the host's data folder. An entry
 * survives into a new cache instance until the cafe session closes. An empty or truncated file
 * gives an empty cache. Adding an order that is present, or updating, deleting or reading one that
 * is absent, throws ArgumentException.
 */
using System;
using System.IO;
using LormeDor.Front.Plugins.AllaNor.Cache;
using Xunit;

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    public class OrderCheckinCacheTests
    {
        [Fact]
        public void Entry_stays_in_the_file_until_the_cafe_session_closes()
        {
            var host = Stand.NewHost();
            var file = Path.Combine(host.GetDataStorageDirectoryPath(), "checkincache.json");
            var orderId = Guid.NewGuid();
            using (var cache = new OrderCheckinCache())
            {
                cache.Add(orderId, new OrderCheckin { OfferId = "1001" });
                // Polls up to about five seconds (100 tries of 50 ms) for the file to contain the
                // offer, so the test passes even if the write does not finish inside Add.
                Stand.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("1001"));
            }

            // A second instance over the same host's folder must read the entry back from the
            // file.
            using (var reloaded = new OrderCheckinCache())
            {
                Assert.Equal("1001", reloaded.GetById(orderId).OfferId);
                // Closing the session is expected to empty the cache and remove the file itself,
                // not just its content.
                host.RaiseCafeSessionClosing();
                Assert.False(reloaded.Contains(orderId));
                Assert.False(File.Exists(file));
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\":{\"Offer")]
        public void Empty_or_cut_off_file_starts_an_empty_cache(string content)
        {
            var host = Stand.NewHost();
            File.WriteAllText(Path.Combine(host.GetDataStorageDirectoryPath(), "checkincache.json"), content);
            using (var cache = new OrderCheckinCache())
                Assert.False(cache.Contains(Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301")));
        }

        [Fact]
        public void Add_of_a_present_order_and_changes_of_an_absent_one_throw()
        {
            Stand.NewHost();
            using (var cache = new OrderCheckinCache())
            {
                var present = Guid.NewGuid();
                var absent = Guid.NewGuid();
                cache.Add(present, new OrderCheckin());
                Assert.Throws<ArgumentException>(() => cache.Add(present, new OrderCheckin()));
                Assert.Throws<ArgumentException>(() => cache.Update(absent, new OrderCheckin()));
                Assert.Throws<ArgumentException>(() => cache.Delete(absent));
                Assert.Throws<ArgumentException>(() => cache.GetById(absent));
            }
        }
    }
}
