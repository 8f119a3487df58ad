/*
 * Checks ScanManager's device search over UDP multicast. A UdpClient joined to the group on port
 * 3400 plays the network: it first catches the M-SEARCH the manager sends, then multicasts four
 * replies. Only the two with the reader device type and a numeric port must come back as
 * ScanDevice events, in the order sent, and no more events may be left once the manager is closed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using EvdaRioLib;
using Xunit;

namespace EvdaRio.Tests
{
    public class ScanManagerTests
    {
        /// <summary>
        /// The multicast group and port that the manager searches on and that the replies are sent
        /// to.
        /// </summary>
        private static readonly IPEndPoint Group = new IPEndPoint(IPAddress.Parse("233.192.120.50"), 3400);

        /// <summary>
        /// {0} is the search target, {1} the name before the slash in EXT, {2} the port and {3} the
        /// MAC; the Session "1" comes from the /1 after the MAC in USN.
        /// </summary>
        private const string Answer = "HTTP/1.1 200 OK\r\nSERVER: AT388/1.0.0.1 UPnp/1.0 Test Device/2.0\r\nST: {0}\r\n" +
            "EXT: {1}/127.0.0.1:{2}\r\nUSN: deviceType:\"reader\"::urn:{3}/1\r\n";

        /// <summary>
        /// An unsolicited announcement, which must be reported like an answer, with {0} name, {1}
        /// port and {2} MAC.
        /// </summary>
        private const string Notify = "NOTIFY *HTTP/1.1\r\nNT: upnp:com.draderio.device.reader\r\nNTS: ssdp:alive\r\n" +
            "EXT: {0}/127.0.0.1:{1}\r\nUSN: deviceType:\"reader\"::urn:{2}/1\r\n";

        [Fact]
        public void SearchIsAnsweredAndReported()
        {
            // The search multicasts: it may run only where lo is the one interface up (the test
            // command's network namespace), so nothing leaves this machine.
            Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(n =>
                n.NetworkInterfaceType == NetworkInterfaceType.Loopback || n.OperationalStatus != OperationalStatus.Up),
                "run the tests through tests/run.sh (network namespace with only lo)");

            var reader = new UdpClient();
            // ReuseAddress lets this socket bind port 3400 alongside any other socket on it, such
            // as the manager's.
            reader.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            reader.Client.Bind(new IPEndPoint(IPAddress.Any, 3400));
            reader.JoinMulticastGroup(Group.Address);
            // Receive throws after 30 seconds instead of blocking forever.
            reader.Client.ReceiveTimeout = 30000;

            // Lets the test wait, with a timeout, for events from whatever thread the manager
            // raises them on.
            var found = new BlockingCollection<ScanManager.ScanDeviceEventArgs>();
            var manager = new ScanManager();
            manager.ScanDevice += (s, e) => found.Add(e);
            try
            {
                Assert.True(manager.Create());
                manager.Start();

                IPEndPoint from = null;
                string search;
                // Other datagrams seen on the group are skipped until the search message arrives.
                do
                {
                    search = Encoding.UTF8.GetString(reader.Receive(ref from));
                } while (!search.StartsWith("M-SEARCH"));
                Assert.Contains("\r\nST:com.draderio.device.reader\r\n", search);
                // Replies sent after Stop are still expected as events.
                manager.Stop();

                // The first reply has another device type and the second a port that is not a
                // number; both must be dropped.
                foreach (string msg in new[] {
                    string.Format(Answer, "com.other.device", "Other", 3000, "000000000001"),
                    string.Format(Answer, "com.draderio.device.reader", "BadPort", "30x0", "000000000002"),
                    string.Format(Answer, "com.draderio.device.reader", "Reader1", 3001, "0011223344AA"),
                    string.Format(Notify, "Reader2", 3002, "0011223344BB") })
                {
                    byte[] data = Encoding.UTF8.GetBytes(msg);
                    reader.Send(data, data.Length, Group);
                }

                ScanManager.ScanDeviceEventArgs first, second;
                Assert.True(found.TryTake(out first, TimeSpan.FromSeconds(30)));
                Assert.True(found.TryTake(out second, TimeSpan.FromSeconds(30)));
                // Reader1 was sent before Reader2, so it is taken first.
                Assert.Equal(new object[] { "Reader1", "127.0.0.1", 3001, "0011223344AA", "1" },
                    new object[] { first.Name, first.Address, first.Port, first.Mac, first.Session });
                Assert.Equal(new object[] { "Reader2", 3002, "0011223344BB" },
                    new object[] { second.Name, second.Port, second.Mac });
            }
            finally
            {
                manager.Close();
                reader.Close();
            }
            // Checked after Close: the two dropped replies raised no event of their own.
            Assert.Equal(0, found.Count);
        }
    }
}
