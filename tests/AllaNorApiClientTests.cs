/*
 * Checks the loyalty API client's certificate calls against the one in-process API server that
 * Stand starts for the whole run. Hold, confirm and cancel move a certificate between free, held
 * and used, and refusals come back as an "error" status with a text. A token the server does not
 * know fails one call, after which the client recovers. Each test takes a certificate number that
 * no earlier test used, so state left on the shared server does not leak between tests.
 */
using System.Net;
using System.Reflection;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Xunit;

namespace LormeDor.Front.Plugins.AllaNor.Tests
{
    public class AllaNorApiClientTests
    {
        [Fact]
        public void Hold_then_confirm_uses_the_certificate()
        {
            Stand.NewHost();
            var certificate = Stand.NewCertificate();
            var hold = AllaNorApiClient.Hold(certificate);
            Assert.Equal("ok", hold.Status);
            // Stand writes each certificate line as "n ART-n", so holding certificate 1001 gives
            // the offer "ART-1001".
            Assert.Equal("ART-" + certificate, hold.Offer);
            Assert.Equal("ok", AllaNorApiClient.Confirm(certificate).Status);
            // A used certificate can no longer be held, and the error text names its state in
            // lower case.
            Assert.Equal($"certificate {certificate} is used", AllaNorApiClient.Hold(certificate).Error);
        }

        [Fact]
        public void Hold_then_cancel_frees_the_certificate()
        {
            Stand.NewHost();
            var certificate = Stand.NewCertificate();
            AllaNorApiClient.Hold(certificate);
            Assert.Equal("ok", AllaNorApiClient.Cancel(certificate).Status);
            Assert.Equal("ok", AllaNorApiClient.Hold(certificate).Status);
        }

        [Fact]
        public void Unknown_certificate_gives_an_error_status_with_its_text()
        {
            Stand.NewHost();
            var hold = AllaNorApiClient.Hold("999");
            Assert.Equal("error", hold.Status);
            Assert.Equal("certificate 999 is unknown", hold.Error);
            Assert.Equal("error", AllaNorApiClient.Cancel("999").Status);
        }

        [Fact]
        public void A_token_the_server_no_longer_knows_fails_once_then_the_client_signs_in_again()
        {
            Stand.NewHost();
            var certificate = Stand.NewCertificate();
            AllaNorApiClient.Hold(certificate);
            // Overwrites the client's private static token by reflection, so the next call goes
            // out with a token the server never issued.
            typeof(AllaNorApiClient).GetField("_token", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "unknown");
            // The server answers 401 before touching the certificate, so it is still held. The
            // test expects the WebException to reach the caller on this call, and the second
            // Cancel to succeed with a newly signed-in token.
            var ex = Assert.Throws<WebException>(() => AllaNorApiClient.Cancel(certificate));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
            Assert.Equal("ok", AllaNorApiClient.Cancel(certificate).Status);
        }
    }
}
