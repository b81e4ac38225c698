using System;
using System.IO;
using System.Threading;
using Resto.Front.Api.V6.Host;
using Xunit;

// The tests share the static PluginContext, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    /// <summary>What the tests start the plug-in's parts on: the front host stand-in over a new data folder.</summary>
    static class Stand
    {
        public static FrontHost NewHost()
        {
            var host = new FrontHost(Path.Combine(Path.GetTempPath(), "allanor-tests", Guid.NewGuid().ToString("N")));
            host.Start();
            return host;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
