/*
 * Checks that a LogView shows trace lines at or below ATrace.Level, leaves out lines above it,
 * empties its text box on Clear, and stops being ATrace's listener once closed. The view runs on
 * its own UI thread through UiThread, and its private controls are reached by reflection.
 */
using System.Reflection;
using System.Windows.Forms;
using EvdaRioLib.Diagnostics;
using Xunit;

namespace EvdaRio.Tests
{
    public class LogViewTests
    {
        [Fact]
        public void TraceLinesUpToTheLevelAppearAndClearEmptiesThem()
        {
            // Level is static and shared, so it is saved here and restored in finally for the
            // tests that follow.
            int level = ATrace.Level;
            ATrace.Level = 3;
            try
            {
                using (var ui = new UiThread(() => new LogView()))
                {
                    var txtLog = ui.Field<TextBox>("txtLog");

                    ATrace.WriteLine("LogViewTests", 4, "line above the level");
                    ATrace.WriteLine("LogViewTests", 3, "line at the level");
                    Assert.True(ui.WaitFor(() => txtLog.Text.Contains("line at the level")));
                    // Checked only after the later, at-level line has shown up, so the earlier
                    // line had its chance to appear.
                    Assert.DoesNotContain("line above the level", ui.Invoke(() => txtLog.Text));

                    ui.Invoke(() => { ui.Field<Button>("btnClear").PerformClick(); return 0; });
                    Assert.Equal(string.Empty, ui.Invoke(() => txtLog.Text));
                }

                // The closed view is no longer a listener.
                Assert.Null(typeof(ATrace).GetField("OutputLog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            }
            finally
            {
                ATrace.Level = level;
            }
        }
    }
}
