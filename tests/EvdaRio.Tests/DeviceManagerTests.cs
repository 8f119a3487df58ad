/*
 * Drives DeviceManager against a FakeReader on loopback. It watches the manager's
 * ConnectStateChanged events and trace lines through blocking collections, with each wait bounded
 * at 30 seconds. The tests cover a login followed by data frames, a login the reader refuses, a
 * close that must stop a reconnect or end a login in progress, and a serial port name with nothing
 * behind it.
 */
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
        /// <summary>
        /// Discards events until one has the wanted state, and throws if 30 seconds pass with no
        /// event at all. Skipped events are consumed, so a later call sees only events after the
        /// one matched.
        /// </summary>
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
        /// Like WaitState but for trace lines, matching by substring; earlier lines are consumed.
        /// </summary>
        private static void WaitLine(BlockingCollection<string> lines, string text)
        {
            string line;
            while (lines.TryTake(out line, TimeSpan.FromSeconds(30)))
            {
                if (line.Contains(text))
                    return;
            }
            throw new TimeoutException("no " + text);
        }

        /// <summary>
        /// Runs the test with the trace lines of the devices, up to their I/O level.
        /// </summary>
        private static void WatchingTrace(Action<BlockingCollection<string>> test)
        {
            int level = ATrace.Level;
            var lines = new BlockingCollection<string>();
            ATrace.OutputLogEventHandler watch = lines.Add;
            UiThread.DetachTraceViews();
            ATrace.Level = 4;
            ATrace.OutputLog += watch;
            try
            {
                test(lines);
            }
            finally
            {
                // Restored even when the test throws, since ATrace is shared by all tests.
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

                // A new manager starts out Disconnected.
                Assert.Equal(ConnectState.Disconnected, device.State);
                Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "4321", false));
                // The test waits for the Connected event separately from the true returned above.
                WaitState(states, ConnectState.Connected);
                Assert.Equal(ConnectState.Connected, device.State);
                // The reader took this password from the login lines.
                Assert.Equal("4321", reader.Password);

                // A control byte becomes a space; a frame split over two reads is joined.
                reader.SendSplit("ABC\t123");
                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("ABC 123", device.Read());
                // A frame is handed back once; a second Read gives an empty string.
                Assert.Equal(string.Empty, device.Read());

                // A frame longer than the receive buffer arrives whole.
                string longData = new string('A', 5000);
                received.Reset();
                // Sent as one frame whose two-byte length field holds 5000.
                reader.Send(longData);
                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(longData, device.Read());

                device.Close();
                // Checked right after Close, without waiting for an event.
                Assert.Equal(ConnectState.Disconnected, device.State);
            }
        }

        [Fact]
        public void NetworkLoginRefusedIsDisconnectedWithError()
        {
            // The reader answers the login with 401 instead of 200.
            using (var reader = new FakeReader("HTTP/1.1 401 Unauthorized"))
            {
                var device = new DeviceManager();
                var states = new BlockingCollection<ConnectStateChangedEventArgs>();
                device.ConnectStateChanged += (s, e) => states.Add(e);

                Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "bad", true));
                var refused = WaitState(states, ConnectState.Disconnected);

                // The Disconnected event carries the reason taken from the status line.
                Assert.Equal("Unauthorized", refused.Error);
                Assert.Equal(ConnectState.Disconnected, device.State);
            }
        }

        [Fact]
        public void CloseCancelsTheReconnectOfADroppedLink()
        {
            WatchingTrace(lines =>
            {
                using (var reader = new FakeReader())
                {
                    var device = new DeviceManager();
                    var states = new BlockingCollection<ConnectStateChangedEventArgs>();
                    device.ConnectStateChanged += (s, e) => states.Add(e);

                    Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "1234", true));
                    WaitState(states, ConnectState.Connected);
                    // Takes the first login's signal, so the WaitLogin at the end counts only
                    // logins that come later.
                    Assert.True(reader.WaitLogin(TimeSpan.FromSeconds(30)));

                    // The device sees the drop and waits a moment to reconnect; the user's close
                    // comes in that moment, or in a later try that the reader hangs up on.
                    reader.IsRefusing = true;
                    reader.Drop();
                    // The trace line of the link closing after the drop; the user's Close comes
                    // right after it.
                    WaitLine(lines, "[NetworkDevice] INFO. Close([");
                    device.Close();
                    // Refusing stops, so a reconnect still pending would now log in and release
                    // WaitLogin.
                    reader.IsRefusing = false;

                    Assert.Equal(ConnectState.Disconnected, device.State);
                    // No login within 5 seconds shows that no reconnect outlived Close.
                    Assert.False(reader.WaitLogin(TimeSpan.FromSeconds(5)));
                }
            });
        }

        [Fact]
        public void CloseDuringTheLoginEndsIt()
        {
            WatchingTrace(lines =>
            {
                // With null the reader never answers the login, so the login is still waiting when
                // Close comes.
                using (var reader = new FakeReader(null))
                {
                    var device = new DeviceManager();

                    // The close comes while the login waits for the reader's answer, at one of a
                    // few points in it: a few rounds. The login ends, and the process goes on.
                    for (int i = 0; i < 3; i++)
                    {
                        Assert.True(device.ConnectNetwork("127.0.0.1", reader.Port, "1234", false));
                        // The login request has gone out, so Close lands while the login waits.
                        WaitLine(lines, "INFO. SendReqAuth()");
                        device.Close();
                        // The login ends with a failure trace line instead of hanging.
                        WaitLine(lines, "ERROR. EndConnect() - Failed to");
                        // The same manager is reused every round, so each close must leave it
                        // ready for the next connect.
                        Assert.Equal(ConnectState.Disconnected, device.State);
                    }
                }
            });
        }

        [Fact]
        public void SerialPortThatDoesNotExistFails()
        {
            var device = new DeviceManager();

            // A name with no port behind it: false, the state stays Disconnected, and Close
            // afterwards is still allowed.
            Assert.False(device.ConnectSerial("COM_NO_SUCH_PORT"));
            Assert.Equal(ConnectState.Disconnected, device.State);
            device.Close();
        }
    }
}
