using System;
using System.Collections.Concurrent;
using System.Threading;
using EvdaRioLib;
using EvdaRioLib.Arguments;
using Xunit;

namespace EvdaRio.Tests
{
    public class DeviceManagerTests
    {
        private static ConnectStateChangedEventArgs WaitState(BlockingCollection<ConnectStateChangedEventArgs> states, ConnectState state)
        {
            ConnectStateChangedEventArgs e;
            while (states.TryTake(out e, TimeSpan.FromSeconds(30)))
            {
                if (e.State == state)
                    return e;
            }
            throw new TimeoutException("no " + state);
        }

        [Fact]
        public void NetworkLoginThenDataIsReadOnce()
        {
            using (var reader = new FakeReader())
            {
                var device = new DeviceManager();
                var states = new BlockingCollection<ConnectStateChangedEventArgs>();
                var received = new ManualResetEventSlim();
                device.ConnectStateChanged += (s, e) => states.Add(e);
                device.DataReceived += (s, e) => received.Set();

                Assert.Equal(ConnectState.Disconnected, device.State);
                Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "4321", false));
                WaitState(states, ConnectState.Connected);
                Assert.Equal(ConnectState.Connected, device.State);
                Assert.Equal("4321", reader.Password);

                // A control byte becomes a space; a frame split over two reads is joined.
                reader.SendSplit("ABC\t123");
                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("ABC 123", device.Read());
                Assert.Equal(string.Empty, device.Read());

                device.Close();
                Assert.Equal(ConnectState.Disconnected, device.State);
            }
        }

        [Fact]
        public void NetworkLoginRefusedIsDisconnectedWithError()
        {
            using (var reader = new FakeReader("HTTP/1.1 401 Unauthorized"))
            {
                var device = new DeviceManager();
                var states = new BlockingCollection<ConnectStateChangedEventArgs>();
                device.ConnectStateChanged += (s, e) => states.Add(e);

                Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "bad", true));
                var refused = WaitState(states, ConnectState.Disconnected);

                Assert.Equal("Unauthorized", refused.Error);
                Assert.Equal(ConnectState.Disconnected, device.State);
            }
        }

        [Fact]
        public void SerialPortThatDoesNotExistFails()
        {
            var device = new DeviceManager();

            Assert.False(device.ConnectSerial("COM_NO_SUCH_PORT"));
            Assert.Equal(ConnectState.Disconnected, device.State);
            device.Close();
        }
    }
}
