using System;
using System.Collections.Concurrent;
using System.Threading;
using EvdaRioLib;
using EvdaRioLib.Arguments;
using EvdaRioLib.Diagnostics;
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

        /// <summary>
        /// Runs the test with an event that a trace line holding the text sets.
        /// </summary>
        private static void WatchingTrace(string text, Action<ManualResetEventSlim> test)
        {
            int level = ATrace.Level;
            var seen = new ManualResetEventSlim();
            ATrace.OutputLogEventHandler watch = msg => { if (msg.Contains(text)) seen.Set(); };
            UiThread.DetachTraceViews();
            ATrace.Level = 3;
            ATrace.OutputLog += watch;
            try
            {
                test(seen);
            }
            finally
            {
                ATrace.OutputLog -= watch;
                ATrace.Level = level;
            }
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

                // A frame longer than the receive buffer arrives whole.
                string longData = new string('A', 5000);
                received.Reset();
                reader.Send(longData);
                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(longData, device.Read());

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
        public void CloseCancelsTheReconnectOfADroppedLink()
        {
            WatchingTrace("[NetworkDevice] INFO. Close([", dropped =>
            {
                using (var reader = new FakeReader())
                {
                    var device = new DeviceManager();
                    var states = new BlockingCollection<ConnectStateChangedEventArgs>();
                    device.ConnectStateChanged += (s, e) => states.Add(e);

                    Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "1234", true));
                    WaitState(states, ConnectState.Connected);
                    Assert.True(reader.WaitLogin(TimeSpan.FromSeconds(30)));

                    // The device sees the drop and waits a moment to reconnect; the user's close
                    // comes in that moment, or in a later try that the reader hangs up on.
                    reader.IsRefusing = true;
                    reader.Drop();
                    Assert.True(dropped.Wait(TimeSpan.FromSeconds(30)));
                    device.Close();
                    reader.IsRefusing = false;

                    Assert.Equal(ConnectState.Disconnected, device.State);
                    Assert.False(reader.WaitLogin(TimeSpan.FromSeconds(5)));
                }
            });
        }

        [Fact]
        public void CloseDuringTheLoginEndsIt()
        {
            WatchingTrace("EndConnect() - Failed to receive response auth", ended =>
            {
                using (var reader = new FakeReader(null))
                {
                    var device = new DeviceManager();

                    Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "1234", false));
                    Assert.True(reader.WaitLogin(TimeSpan.FromSeconds(30)));
                    device.Close();

                    // The login that waited for the answer ends, and the process goes on.
                    Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
                    Assert.Equal(ConnectState.Disconnected, device.State);
                }
            });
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
