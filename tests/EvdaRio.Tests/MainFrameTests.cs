/*
 * Drives the agent end to end: a MainFrame runs on its own UI thread, and its HTTP service on port
 * 52325 is called through Http.Body. GlobalData is static and shared by the tests and the frame,
 * so each test loads it, changes some fields and saves it before the frame is made. The tests
 * cover start-up and shutdown through Program.Main, connecting to a FakeReader and keeping read
 * lists, cancelled or refused connections, and copying files from a device folder named by
 * RAPI_DEVICE_PATH.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvdaRio.Data;
using EvdaRio.Dialogs;
using Xunit;

namespace EvdaRio.Tests
{
    /// <summary>
    /// The agent as the program joins it: MainFrame shown, its service on port 52325.
    /// </summary>
    public class MainFrameTests
    {
        /// <summary>
        /// Every request in these tests goes to this one fixed port.
        /// </summary>
        private const int SERVICE_PORT = 52325;

        /// <summary>
        /// Only a random path under the temp folder; nothing is created, so a test can check
        /// whether the code under test creates or removes it.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        /// <summary>
        /// Polls for up to 60 seconds and returns false on timeout, so the assert fails instead of
        /// the test hanging.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(60));
        }

        [Fact]
        public void ProgramServesUntilClosed()
        {
            // Program.Main is non-public, so it is found by reflection and run as the real entry
            // point.
            var main = typeof(MainFrame).Assembly.GetType("EvdaRio.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var thread = new Thread(() => main.Invoke(null, null));
            // Windows Forms needs an STA thread, as the program's main thread is.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if Main never returns.
            thread.IsBackground = true;
            // Lets go of LogViews left over from earlier tests before Main makes its own frame.
            UiThread.DetachTraceViews();
            thread.Start();

            string state = null;
            // A WebException means the service is not listening yet, so the loop retries until it
            // answers.
            Assert.True(WaitFor(() => { try { state = Http.Body(SERVICE_PORT, "/CheckState"); return true; } catch (WebException) { return false; } }));
            Assert.Equal("Disconnected", state);

            // Single fails if Main opened no MainFrame or more than one.
            var frame = Application.OpenForms.OfType<MainFrame>().Single();
            // Close has to run on the frame's own thread, hence Invoke.
            frame.Invoke(new Action(frame.Close));
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)));

            // Binding the port again succeeds only once the closed program has released it.
            var listener = new TcpListener(IPAddress.Loopback, SERVICE_PORT);
            listener.Start();
            listener.Stop();

            // One log file per day lives in the Log folder beside the assembly, named with the
            // date as yyyyMMdd.
            string log = Path.Combine(Path.GetDirectoryName(frame.GetType().Assembly.Location), "Log",
                string.Format("EvdaRio_{0:yyyyMMdd}.log", DateTime.Now));
            Assert.Contains("[MainFrame] INFO. MainFrame_Load()", File.ReadAllText(log));
        }

        [Fact]
        public void HostConnectsReadsAndKeepsLists()
        {
            using (var reader = new FakeReader())
            {
                // Loading first means only the fields set below differ from the saved settings
                // when SaveData writes them.
                GlobalData.LoadData();
                GlobalData.Method = ConnectionMethod.Network;
                GlobalData.Address = "127.0.0.1";
                GlobalData.Port = reader.Port;
                GlobalData.Password = "1234";
                GlobalData.IsKeyboard = false;
                GlobalData.IsAutoReconnect = false;
                // A fresh folder that does not exist yet, so the list test below starts from
                // nothing.
                GlobalData.Path = NewFolder();
                GlobalData.SaveData();

                using (new UiThread(() => new MainFrame()))
                {
                    // Before any connection, StartList answers false.
                    Assert.Equal("false", Http.Body(SERVICE_PORT, "/StartList"));
                    Assert.Equal("Connected", Http.Body(SERVICE_PORT, "/Connect"));

                    reader.Send("TAG-0001");
                    string data = string.Empty;
                    // Each poll's answer is appended to data, and the loop ends once the gathered
                    // text holds the tag.
                    Assert.True(WaitFor(() => (data += Http.Body(SERVICE_PORT, "/ReadData")).Contains("TAG-0001")));

                    Assert.Equal("true", Http.Body(SERVICE_PORT, "/StartList"));
                    // Once connected, StartList has made the folder with exactly one list file;
                    // Single fails on none or several.
                    string list = Directory.GetFiles(GlobalData.Path).Single();
                    reader.Send("TAG-0002");
                    // A tag read while the list runs is written into its file.
                    Assert.True(WaitFor(() => File.ReadAllText(list).Contains("TAG-0002")));
                    Assert.Equal("true", Http.Body(SERVICE_PORT, "/StopList"));
                    Assert.Equal("true", Http.Body(SERVICE_PORT, "/DeleteList"));
                    // DeleteList removes the whole folder, not just the file.
                    Assert.False(Directory.Exists(GlobalData.Path));

                    Assert.Equal("Disconnected", Http.Body(SERVICE_PORT, "/Disconnect"));
                    Assert.Equal("Disconnected", Http.Body(SERVICE_PORT, "/CheckState"));
                }
            }
        }

        [Fact]
        public async Task CancelledOrFailedConnectAnswersDisconnected()
        {
            GlobalData.LoadData();
            GlobalData.Method = ConnectionMethod.Network;
            // An empty address makes Connect open the OptionDialog and wait on it, so the request
            // runs on a task while the test answers the dialog.
            GlobalData.Address = string.Empty;
            GlobalData.SaveData();

            using (var ui = new UiThread(() => new MainFrame()))
            {
                var connect = Task.Run(() => Http.Body(SERVICE_PORT, "/Connect"));
                OptionDialog dialog = null;
                Assert.True(ui.WaitFor(() => (dialog = Application.OpenForms.OfType<OptionDialog>().FirstOrDefault()) != null));
                // DialogResult is set on the dialog's thread, which ends the modal dialog.
                dialog.Invoke(new Action(() => dialog.DialogResult = DialogResult.Cancel));

                // The pending Connect request returns only after the dialog is cancelled.
                Assert.Equal("Disconnected", await connect);
                Assert.Equal("Disconnected", Http.Body(SERVICE_PORT, "/CheckState"));

                // Port 0 is refused before any connection is tried.
                GlobalData.Address = "127.0.0.1";
                GlobalData.Port = 0;
                Assert.Equal("Disconnected", Http.Body(SERVICE_PORT, "/Connect"));
                Assert.Equal("Disconnected", Http.Body(SERVICE_PORT, "/CheckState"));
            }
        }

        [Fact]
        public void DockedDeviceFilesAreCopiedOnce()
        {
            // remote is where RemotePath lands under the device root.
            string device = NewFolder(), local = NewFolder(), remote = Path.Combine(device, "Program Files", "Reader Client");
            // Device access is pointed at a plain folder that does not exist yet, so no files are
            // there when the frame starts.
            Environment.SetEnvironmentVariable("RAPI_DEVICE_PATH", device);
            GlobalData.LoadData();
            GlobalData.LocalPath = local;
            GlobalData.RemotePath = @"\Program Files\Reader Client";
            GlobalData.SaveData();

            using (new UiThread(() => new MainFrame()))
            {
                // With no device folder yet, the local folder is not even created.
                Assert.False(Directory.Exists(local));

                string staging = NewFolder();
                Directory.CreateDirectory(Path.Combine(staging, "Program Files", "Reader Client"));
                File.WriteAllText(Path.Combine(staging, "Program Files", "Reader Client", "RFID_SCAN_IN.csv"), "rfid,in");
                File.WriteAllText(Path.Combine(staging, "Program Files", "Reader Client", "BARCODE_SCAN_OUT.txt"), "barcode out");
                // The files are built elsewhere and moved in with one Directory.Move, so the
                // device folder appears complete at once.
                Directory.Move(staging, device);

                // The remote files are removed once copied, so an empty folder means the copy has
                // finished.
                Assert.True(WaitFor(() => !Directory.EnumerateFiles(remote).Any()));
                // Sorting by name puts BARCODE before RFID, which the checks below rely on.
                var copied = Directory.GetFiles(local).Select(Path.GetFileName).OrderBy(f => f).ToArray();
                // Exactly two files: each source file was copied once.
                Assert.Equal(2, copied.Length);
                // Each copy gets an underscore, eight digits, an underscore and six digits before
                // its extension.
                Assert.Matches(@"^BARCODE_SCAN_OUT_\d{8}_\d{6}\.txt$", copied[0]);
                Assert.Matches(@"^RFID_SCAN_IN_\d{8}_\d{6}\.csv$", copied[1]);
                Assert.Equal("barcode out", File.ReadAllText(Path.Combine(local, copied[0])));
                Assert.Equal("rfid,in", File.ReadAllText(Path.Combine(local, copied[1])));
            }
            // Cleared so that later frames do not look at this test's folder.
            Environment.SetEnvironmentVariable("RAPI_DEVICE_PATH", null);
        }
    }
}
