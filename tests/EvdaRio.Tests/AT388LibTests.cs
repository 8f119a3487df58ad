/*
 * Drives AT388Lib over a pseudo-terminal pair. Each test builds a fresh pair in its own temp
 * folder and starts a background device task with a list of canned replies. It then calls a lib
 * method and checks both the line the device received and the value the method returned. The
 * Connect helper always queues the version reply first and checks that "~rv" is the first line
 * seen, so the replies a test passes answer only the commands that follow. m_Seen carries every
 * received line from the device task to the test thread. Dispose tears down in order: lib, socat,
 * device task, streams, folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using AT388ConfigUtil;
using EvdaRioLib.Diagnostics;
using Xunit;

namespace EvdaRio.Tests
{
    /// <summary>
    /// AT388Lib against a pty pair made by socat: the lib opens one end as its serial port, the
    /// test answers on the other end as the device would. Needs the serial shim in LD_PRELOAD.
    /// </summary>
    public class AT388LibTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait here: the pty links appearing, a line reaching the device,
        /// the trace lines, and each step of teardown.
        /// </summary>
        const int WAIT_MS = 5000;
        /// <summary>
        /// The reply to the version query, which Connect queues ahead of each test's own replies.
        /// </summary>
        const string VERSION = "~Drv1.00";

        readonly string m_strDir;
        readonly string m_strPort;
        readonly Process m_Socat;
        readonly FileStream m_DevIn;
        readonly FileStream m_DevOut;
        /// <summary>
        /// Lines the device task has read, in arrival order. NextSeen takes them one at a time with
        /// a timeout, so a silent lib fails the test instead of hanging it.
        /// </summary>
        readonly BlockingCollection<string> m_Seen = new BlockingCollection<string>();
        readonly AT388Lib m_Lib = new AT388Lib();
        /// <summary>
        /// Null until StartDevice runs, as in Connect_MissingPort_ReturnsFalse; Dispose waits on it
        /// only when it was set.
        /// </summary>
        Task m_Device;

        public AT388LibTests()
        {
            // A unique folder per test instance, so the COM3 link of one test cannot meet another
            // test's.
            m_strDir = Path.Combine(Path.GetTempPath(), "at388_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_strDir);
            m_strPort = Path.Combine(m_strDir, "COM3");
            string device = m_strPort + ".device";
            // Two linked raw ptys with echo off. The lib opens the COM3 link and the test reads
            // and writes the .device link, so the lib's own commands do not come back to it as
            // replies.
            m_Socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", m_strPort, device)) { UseShellExecute = false });
            // socat makes the links after it has started, so wait for both before opening the
            // device end.
            Assert.True(WaitFor(() => File.Exists(m_strPort) && File.Exists(device)), "socat made no pty pair");
            // Separate read and write streams: Mono's FileStream writes its read buffer back out
            // when one ReadWrite stream on a pty is written after a read.
            m_DevIn = new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_DevOut = new FileStream(device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public void Dispose()
        {
            m_Lib.Close();
            // Ends the device task too: its read fails once the pty master is gone.
            try { m_Socat.Kill(); } catch (InvalidOperationException) { }
            // Kill returns before the process has ended; waiting lets socat remove its links
            // before the folder is deleted.
            m_Socat.WaitForExit(WAIT_MS);
            if (m_Device != null)
                m_Device.Wait(WAIT_MS);
            m_DevIn.Dispose();
            m_DevOut.Dispose();
            // Recursive, so any link still in the folder goes with it.
            Directory.Delete(m_strDir, true);
        }

        /// <summary>
        /// Polls cond every 20 ms until it is true. Once more than WAIT_MS has passed it returns
        /// false instead of throwing, so callers can assert with their own message.
        /// </summary>
        static bool WaitFor(Func<bool> cond)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.ElapsedMilliseconds > WAIT_MS)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Answers each non-empty CRLF line with the next reply; every line is put in m_Seen.
        /// </summary>
        void StartDevice(params string[] replies)
        {
            Queue<string> queue = new Queue<string>(replies);
            // LongRunning gives the blocking read loop a thread of its own rather than a pool
            // thread.
            m_Device = Task.Factory.StartNew(() =>
            {
                StringBuilder line = new StringBuilder();
                try
                {
                    int b;
                    while ((b = m_DevIn.ReadByte()) >= 0)
                    {
                        // CR is dropped and LF ends the line, so the bytes "~rv\r\n" become the
                        // line "~rv".
                        if (b == '\r') continue;
                        if (b != '\n') { line.Append((char)b); continue; }
                        // SetWifiInfo ends its frame with CRLF twice: the empty line gets no reply.
                        if (line.Length == 0) continue;
                        m_Seen.Add(line.ToString());
                        line.Clear();
                        // Once the replies run out, lines are still recorded but get no answer.
                        if (queue.Count > 0)
                        {
                            // Each reply goes out with CRLF; for example "~Di0000" is written as 9
                            // bytes.
                            byte[] reply = Encoding.ASCII.GetBytes(queue.Dequeue() + "\r\n");
                            m_DevOut.Write(reply, 0, reply.Length);
                            m_DevOut.Flush();
                        }
                    }
                }
                catch (Exception) { }   // socat killed in Dispose
            }, TaskCreationOptions.LongRunning);
        }

        string NextSeen()
        {
            string line;
            Assert.True(m_Seen.TryTake(out line, WAIT_MS), "the device got no line");
            return line;
        }

        /// <summary>
        /// Starts the device with the version reply first and the given replies after it, then
        /// connects the lib to the COM3 link. It checks that the version query went out first, so
        /// NextSeen afterwards returns the lines of the command under test.
        /// </summary>
        void Connect(params string[] replies)
        {
            StartDevice(new[] { VERSION }.Concat(replies).ToArray());
            Assert.True(m_Lib.Connect(m_strPort));
            Assert.Equal("~rv", NextSeen());
        }

        [Fact]
        public void Connect_SendsVersionQuery()
        {
            // All the checks are in the Connect helper.
            Connect();
        }

        [Fact]
        public void Connect_MissingPort_ReturnsFalse()
        {
            // A fresh lib and no pty at that path: Connect must return false.
            Assert.False(new AT388Lib().Connect(Path.Combine(m_strDir, "COM9")));
        }

        /// <summary>
        /// The second row has an address octet over 255, a word as mask and a three-part gateway.
        /// For it the test expects the fixed values given in the row, not any part of the reply.
        /// </summary>
        [Theory]
        [InlineData("~Dipget 10.1.2.3,255.255.0.0,10.1.2.254", "10.1.2.3", "255.255.0.0", "10.1.2.254")]
        [InlineData("~Dipget 10.1.2.300,mask,10.1.2", "0.0.0.0", "255.255.255.0", "192.168.0.1")]
        public void GetIPInfo_ParsesReply(string reply, string addr, string mask, string gateway)
        {
            Connect(reply);
            // Null going in, so the values seen after the call are the ones the lib set.
            string a = null, m = null, g = null;

            Assert.True(m_Lib.GetIPInfo(ref a, ref m, ref g));
            Assert.Equal("~dipget", NextSeen());
            Assert.Equal(new[] { addr, mask, gateway }, new[] { a, m, g });
        }

        /// <summary>
        /// SetIPInfo passes only on "~Di0000" and SetWifiInfo only on "~Da0000". A reply in the
        /// other method's form, or with other digits, gives false.
        /// </summary>
        [Theory]
        [InlineData(false, "~Di0000", true)]
        [InlineData(false, "~Di0001", false)]
        [InlineData(false, "~Da0000", false)]
        [InlineData(true, "~Da0000", true)]
        [InlineData(true, "~Da00FF", false)]
        [InlineData(true, "~Di0000", false)]
        public void SetInfo_ChecksReply(bool wifi, string reply, bool expected)
        {
            Connect(reply);

            bool result = wifi
                ? m_Lib.SetWifiInfo("myssid", "mykey")
                : m_Lib.SetIPInfo("10.1.2.3", "255.255.255.0", "10.1.2.254");

            // The device records the command before it writes the reply, so by the time the call
            // has returned the line is already in m_Seen.
            Assert.Equal(wifi ? "~dapinfo myssid,mykey" : "~dipset 10.1.2.3,255.255.255.0,10.1.2.254", NextSeen());
            Assert.Equal(expected, result);
        }

        /// <summary>
        /// The trace must show the password masked, both in the sent command and in the result
        /// line, whether the reply means success (INFO) or failure (ERROR). The device itself still
        /// receives the password in clear.
        /// </summary>
        [Theory]
        [InlineData("~Da0000", "INFO. SetWifiInfo([myssid], [********])")]
        [InlineData("~Da0001", "ERROR. SetWifiInfo([myssid], [********])")]
        public void SetWifiInfo_KeepsPasswordOutOfTrace(string reply, string expected)
        {
            const string PASSWORD = "S3cretKey";
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            ATrace.OutputLogEventHandler handler = msg => lines.Enqueue(msg);
            // OutputLog takes one handler only (BeginInvoke): set aside any a LogView left behind.
            FieldInfo field = typeof(ATrace).GetField("OutputLog", BindingFlags.Static | BindingFlags.NonPublic);
            // Kept so that finally can put back whatever handler was there before.
            object saved = field.GetValue(null);
            int level = ATrace.Level;
            // Runs before the test's handler is attached.
            Connect(reply);
            try
            {
                // Cleared first, so after the += the test's handler is the only one.
                field.SetValue(null, null);
                ATrace.OutputLog += handler;
                // Level 5, at which the test expects the SEND and RECV lines to be traced.
                ATrace.Level = 5;

                m_Lib.SetWifiInfo("myssid", PASSWORD);

                Assert.Equal("~dapinfo myssid," + PASSWORD, NextSeen());
                // Trace lines arrive asynchronously, so poll until all three have come; on failure
                // the message lists every line received.
                Assert.True(WaitFor(() => lines.Any(l => l.Contains("SEND. ~dapinfo myssid,********"))
                    && lines.Any(l => l.Contains("RECV. " + reply)) && lines.Any(l => l.Contains(expected))),
                    "expected trace lines missing:\n" + string.Concat(lines));
                // Checked after the wait, so every line that arrived is searched for the clear
                // password.
                Assert.DoesNotContain(lines, l => l.Contains(PASSWORD));
            }
            finally
            {
                ATrace.OutputLog -= handler;
                // Restores the handler saved before the test, along with the level on the next
                // line.
                field.SetValue(null, saved);
                ATrace.Level = level;
            }
        }
    }
}
