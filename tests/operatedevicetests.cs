using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using obrovik;
using Xunit;

namespace obrovik.Tests
{
    /// <summary>
    /// The commands operatedevice sends, read on the far side of a pty. Nothing answers, so the
    /// reply handler (which reaches WPF) never runs.
    /// </summary>
    public class operatedevicetests
    {
        private static SerialPort port
        {
            get { return (SerialPort)typeof(operatedevice).GetField("sp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(operatedevice.instance); }
        }

        // As the connecting page starts a scan, with the test's ptys as the serial ports.
        private static void scanports(params pty[] ptys)
        {
            operatedevice.instance.initsp();
            // A pty has no modem lines, so DTR and RTS can't be set on it.
            port.DtrEnable = false;
            port.RtsEnable = false;
            operatedevice.instance.str = ptys.Select(p => p.path).ToArray();
        }

        [Fact]
        public void scanstepssendtheircommandtoeveryport()
        {
            using (pty a = new pty())
            using (pty b = new pty())
            {
                scanports();
                Assert.False(operatedevice.instance.checkPort());

                scanports(a, b);
                // No device answers, so no device is found.
                Assert.False(operatedevice.instance.checkPort());
                Assert.Equal("{\"command\":\"ReadProduct\"}\n", a.received());
                Assert.Equal("{\"command\":\"ReadProduct\"}\n", b.received());
                operatedevice.instance.getwifi();
                operatedevice.instance.checkerror();
                operatedevice.instance.getwifilist();
                foreach (pty p in new[] { a, b })
                {
                    Assert.Equal("{\"command\":\"ReadWifi\"}\r\n\n{\"command\":\"GetLastError\"}\r\n\n{\"command\":\"ScanWifiList\"}\r\n\n", p.received());
                }
                Assert.False(port.IsOpen);
            }
        }

        [Fact]
        public void aportthatcannotbeopenedisskippedandthescangoeson()
        {
            using (pty b = new pty())
            {
                scanports(b);
                operatedevice.instance.str = new[] { "/dev/obrovik-no-such-port", b.path };
                Assert.False(operatedevice.instance.checkPort());
                Assert.Equal("{\"command\":\"ReadProduct\"}\n", b.received());
                Assert.False(port.IsOpen);
            }
        }

        [Fact]
        public void writewifisendssetupwifiasvalidjson()
        {
            using (pty a = new pty())
            {
                scanports(a);
                operatedevice.instance.writeWIFI("my \"home\"", "pa\\ss", "WPA", a.path);
                // The reply handler would close the port; nothing replies here.
                port.Close();
                JObject command = JObject.Parse(a.received());
                Assert.Equal("SetupWifi", (string)command["command"]);
                Assert.Equal("my \"home\"", (string)command["SSID"]);
                Assert.Equal("pa\\ss", (string)command["password"]);
                Assert.Equal("WPA", (string)command["type"]);
            }
        }

        [Fact]
        public void dataandactivatecommandsgotothechosenport()
        {
            using (pty a = new pty())
            using (pty b = new pty())
            {
                scanports(a, b);
                operatedevice.instance.exportcsv("/tmp", b.path);
                port.Close();
                // No reply comes, so the port stays open until the next command closes it.
                operatedevice.instance.readdata(b.path);
                operatedevice.instance.clearData(b.path);
                Assert.Equal("{\"command\":\"ReadData\"}\r\n\n{\"command\":\"ReadData\"}\r\n\n{\"command\":\"ClearData\"}\r\n\n", b.received());
                Assert.Equal("", a.received(200));
                // A port that can't be opened gives no export and no data.
                Assert.False(operatedevice.instance.exportcsv("/tmp", "/dev/obrovik-no-such-port"));
                Assert.False(operatedevice.instance.readdata("/dev/obrovik-no-such-port"));

                // With no reply there is no result to return.
                Assert.Throws<ArgumentOutOfRangeException>(() => operatedevice.instance.writeActivateData("{\\\"result\\\":\\\"success\\\"}", a.path));
                JObject command = JObject.Parse(a.received());
                Assert.Equal("DeviceActivate", (string)command["command"]);
                Assert.Equal("success", (string)JObject.Parse((string)command["ActivateData"])["result"]);
                Assert.False(port.IsOpen);
            }
        }
    }
}
