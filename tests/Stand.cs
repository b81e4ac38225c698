using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AllaNorApi;
using LormeDor.Front.Plugins.AllaNor.Properties;
using Resto.Front.Api.V6.Host;
using Xunit;

// The tests share the static PluginContext, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    /// <summary>
    /// What the tests start the plug-in's parts on: the front host stand-in over a new data folder, and
    /// one loyalty API stand-in for the whole run, since the client reads its settings once.
    /// </summary>
    static class Stand
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "allanor-tests", Guid.NewGuid().ToString("N"));
        private static int _lastCertificate = 1000;

        static Stand()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var prefix = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var certificates = Path.Combine(Directory.CreateDirectory(Folder).FullName, "certificates.txt");
            File.WriteAllLines(certificates, Enumerable.Range(1001, 50).Select(n => $"{n} ART-{n}"));
            var server = new AllaNorApiServer(prefix, Settings.Default.ApiLogin, Settings.Default.ApiPassword, certificates);
            Settings.Default.ApiEndpoint = prefix;
            new Thread(server.Run) { IsBackground = true }.Start();
        }

        public static FrontHost NewHost()
        {
            var host = new FrontHost(Path.Combine(Folder, Guid.NewGuid().ToString("N")));
            host.Start();
            return host;
        }

        /// <summary>A free certificate of the server's, for the product with article "ART-" and its number.</summary>
        public static string NewCertificate() => (++_lastCertificate).ToString();

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
