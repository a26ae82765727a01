/*
 * Tests httptool.httpget against an in-process cloudserver on a free loopback port. Each test
 * instance starts the server, points httptool's shared domainstr at it and stops the server on
 * Dispose. The tests parse each reply body with Newtonsoft's JObject and cover a login, a refused
 * password, an address with no listener, and the attach, activate and channel-read sequence.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using cloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace obrovik.Tests
{
    /// <summary>
    /// httptool.httpget against the cloud stand-in, called as login, the scan and activation call it.
    /// </summary>
    public class httptooltests : IDisposable
    {
        private readonly cloudserver server;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own server with no
        /// tokens or attached devices carried over. domainstr is static, so it is reset here after
        /// a test changes it.
        /// </summary>
        public httptooltests()
        {
            string root = "http://127.0.0.1:" + freeport() + "/";
            server = new cloudserver(root, Path.Combine(AppContext.BaseDirectory, "accounts.json"));
            server.start();
            httptool.httptool.domainstr = root;
        }

        public void Dispose()
        {
            server.stop();
        }

        private static int freeport()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static JObject get(string path)
        {
            return JObject.Parse(httptool.httptool.httpget(httptool.httptool.domainstr + path, ""));
        }

        [Fact]
        public void loginwithrightpasswordgivesatoken()
        {
            JObject reply = get("accounts/login?username=demo&password=demo1234");
            Assert.Equal("success", (string)reply["result"]);
            Assert.False(string.IsNullOrEmpty((string)reply["token_id"]));
            Assert.NotNull(reply["account"]["avatar"]);
        }

        [Fact]
        public void wrongpasswordreturnstheserverserrorbody()
        {
            JObject reply = get("accounts/login?username=demo&password=wrong");
            Assert.Equal("error", (string)reply["result"]);
            Assert.Equal("permission_denied", (string)reply["errorCode"]);
        }

        [Fact]
        public void nothinglisteningreturnsexception()
        {
            // A port that freeport has just released has no listener, so the request fails and
            // httpget returns the text Exception instead of throwing.
            httptool.httptool.domainstr = "http://127.0.0.1:" + freeport() + "/";
            Assert.Equal("Exception", httptool.httptool.httpget(httptool.httptool.domainstr + "accounts/login?username=demo&password=demo1234", ""));
        }

        [Fact]
        public void activateddevicehasachannelwiththeproductsfields()
        {
            string token = (string)get("accounts/login?username=demo&password=demo1234")["token_id"];
            string device = "products/sensor-th/devices/SN0001/";
            // The attach call comes first because cloudserver's activate refuses a device whose
            // recorded owner is not the calling user.
            Assert.Equal("success", (string)get(device + "attach?token_id=" + token)["result"]);
            JObject activated = get(device + "activate?token_id=" + token);
            Assert.Equal("success", (string)activated["result"]);
            Assert.NotNull(activated["channel"]["metadata"]);

            JObject channel = get("channels/" + (string)activated["channel"]["channel_id"] + "?token_id=" + token);
            Assert.Equal("success", (string)channel["result"]);
            Assert.Equal("SN0001", (string)channel["channel"]["name"]);
            Assert.Equal("Temperature", (string)channel["channel"]["field1"]);
            Assert.Equal("", (string)channel["channel"]["channel_icon"]);
        }
    }
}
