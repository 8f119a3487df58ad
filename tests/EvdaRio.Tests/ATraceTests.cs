/*
 * Checks how ATrace delivers trace lines to its OutputLog listeners, waiting up to 30 seconds for
 * each line. Each test first detaches any trace views and then attaches its own listeners. Because
 * the OutputLog event and Level are static and shared by every test, the listeners are removed in
 * finally.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using EvdaRioLib.Diagnostics;
using Xunit;

namespace EvdaRio.Tests
{
    public class ATraceTests
    {
        /// <summary>
        /// A generous bound for a line to arrive; running out fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [Fact]
        public void EveryListenerGetsTheLines()
        {
            var first = new BlockingCollection<string>();
            var second = new BlockingCollection<string>();
            // Both listeners are BlockingCollection.Add method groups, so each one only stores
            // what it receives.
            ATrace.OutputLogEventHandler firstListener = first.Add, secondListener = second.Add;
            UiThread.DetachTraceViews();
            ATrace.OutputLog += firstListener;
            ATrace.OutputLog += secondListener;
            try
            {
                // A single ErrorLine call: both listeners must receive it, not only the first one
                // attached.
                ATrace.ErrorLine("ATraceTests", "a line for two");

                string line;
                Assert.True(first.TryTake(out line, Timeout));
                Assert.Contains("a line for two", line);
                Assert.True(second.TryTake(out line, Timeout));
                Assert.Contains("a line for two", line);
            }
            finally
            {
                ATrace.OutputLog -= firstListener;
                ATrace.OutputLog -= secondListener;
            }
        }

        [Fact]
        public async Task ShutdownRightAfterStartUpReturnsAndLinesGoOnWithoutALogFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string blocked = Path.GetTempFileName();    // a file where the log folder would be
            var lines = new BlockingCollection<string>();
            ATrace.OutputLogEventHandler listener = lines.Add;
            UiThread.DetachTraceViews();
            ATrace.OutputLog += listener;
            try
            {
                // The log thread may or may not have begun when Shutdown comes: a few rounds.
                var rounds = Task.Run(() =>
                {
                    for (int i = 0; i < 10; i++)
                    {
                        ATrace.StartUp(typeof(ATraceTests).Assembly, folder);
                        ATrace.Shutdown();
                    }
                });
                // WhenAny returns the first task to finish: rounds if all ten rounds ended, or the
                // delay if they hung past the timeout.
                Assert.Same(rounds, await Task.WhenAny(rounds, Task.Delay(Timeout)));

                // The path runs through a file, so the log folder cannot be created.
                ATrace.StartUp(typeof(ATraceTests).Assembly, Path.Combine(blocked, "Log"));
                ATrace.ErrorLine("ATraceTests", "line without a file");
                string line;
                Assert.True(lines.TryTake(out line, Timeout));
                Assert.Contains("line without a file", line);
            }
            finally
            {
                // Ends the second log thread, or one that the first Shutdown left running.
                ATrace.Shutdown();
                ATrace.OutputLog -= listener;
                File.Delete(blocked);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
