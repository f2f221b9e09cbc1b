/*
 * Checks the connection components and the UDP ping against real failures and a loopback echo.
 * Serial and UDP connects must report one "Connect failed: " error and clear their outputs when
 * they fail. Disconnecting must close the link that was handed out. The ping must tell a reply, a
 * timeout and a bad address apart.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Xunit;

namespace Penguino.Tests
{
    public class LinkTests
    {
        [Fact]
        public void ConnectSerial_ReportsAMissingPortAndNoErrorWhenOff()
        {
            var doc = new GH_Document();
            var connect = new ConnectSerialComponent();
            doc.AddObject(connect, false);
            // A port path that does not exist makes the connect fail. No link is output.
            Bench.Set(connect, ("COM", "/dev/penguino-missing"), ("Connect", true));

            Assert.StartsWith("Connect failed: ", Assert.Single(connect.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.Null(Bench.Output(connect, "Link"));
            Assert.Equal(false, Bench.Output(connect, "Connected"));

            // Turning Connect off clears the earlier error instead of leaving it or adding
            // another.
            Bench.Set(connect, ("Connect", false));
            Assert.Empty(connect.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(false, Bench.Output(connect, "Connected"));
        }

        [Fact]
        public void ConnectUdp_HandsOnAWorkingLinkReportsBadAddressAndDisposesOnDisconnect()
        {
            using (var bench = new Bench())
            {
                // The bench's connect component is already connected, and the LED line sent
                // through its link reaches the bench's receiver.
                var link = (IPenguino)Bench.Output(bench.Connect, "Link");
                Assert.Equal(true, Bench.Output(bench.Connect, "Connected"));
                bench.Add(new LedPwmComponent(), ("Value", 128));
                Assert.Equal(new[] { "LED,9,128" }, bench.Received());

                // Disconnecting closes the link handed out earlier, so the reference still held
                // here reports IsConnected false.
                Bench.Set(bench.Connect, ("Connect", false));
                Assert.False(link.IsConnected);
                Assert.Null(Bench.Output(bench.Connect, "Link"));
                Assert.Equal(false, Bench.Output(bench.Connect, "Connected"));

                // 999 is not a valid IPv4 octet, so the connect fails and the outputs stay
                // cleared.
                Bench.Set(bench.Connect, ("IP", "999.1.1.1"), ("Connect", true));
                Assert.StartsWith("Connect failed: ", Assert.Single(bench.Connect.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
                Assert.Null(Bench.Output(bench.Connect, "Link"));
                Assert.Equal(false, Bench.Output(bench.Connect, "Connected"));
            }
        }

        [Fact]
        public async Task UdpPing_ReadsTheEchoTimesOutWithoutOneAndReportsBadAddress()
        {
            // Port 0 lets the OS choose a free loopback port. The task echoes exactly one datagram
            // back to whoever sent it.
            using (var echo = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var answer = Task.Run(() =>
                {
                    IPEndPoint from = null;
                    var data = echo.Receive(ref from);
                    echo.Send(data, data.Length, from);
                });
                var doc = new GH_Document();
                var ping = new UdpPingComponent();
                doc.AddObject(ping, false);
                // The echo returns the ping's payload unchanged, so a Reply of PING shows what the
                // component sends. Awaiting the task surfaces any exception from the echo side.
                Bench.Set(ping, ("IP", "127.0.0.1"), ("Port", ((IPEndPoint)echo.Client.LocalEndPoint).Port), ("TimeoutMs", 2000));
                await answer;
                Assert.Equal(true, Bench.Output(ping, "Alive"));
                Assert.Equal("PING", Bench.Output(ping, "Reply"));

                // The echo task has already answered once, so this ping gets no reply. A timeout
                // gives Alive false and an empty Reply, but no error.
                Bench.Set(ping, ("TimeoutMs", 50));
                Assert.Equal(false, Bench.Output(ping, "Alive"));
                Assert.Equal("", Bench.Output(ping, "Reply"));
                Assert.Empty(ping.RuntimeMessages(GH_RuntimeMessageLevel.Error));

                Bench.Set(ping, ("IP", "999.1.1.1"));
                Assert.Single(ping.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            }
        }
    }
}
