using System;
using System.Windows.Forms;
using EvdaRioLib.Util;
using Xunit;

namespace EvdaRio.Tests
{
    public class SysUtilTests
    {
        [Fact]
        public void SendKeyMessageTypesCommandCharactersAsThemselves()
        {
            // Mono's SendKeys types no braced command character as itself (it refuses {(} and sends
            // Shift for {+}), and may deliver the keys of a longer text out of order: there one
            // plain key shows the path reaches the focused window.
            string text = (Type.GetType("Mono.Runtime") == null) ? "A+b^c%d~e(f)g{h}i[j]1" : "S";
            var box = new TextBox();

            using (var ui = new UiThread(() => { var form = new Form(); form.Controls.Add(box); return form; }))
            {
                // SendKeys types into the active window: the keys go once the window manager made it so.
                ui.Invoke(() => { ui.Form.Activate(); return 0; });
                Assert.True(ui.WaitFor(() => Form.ActiveForm == ui.Form));
                ui.Invoke(() => { box.Focus(); SysUtil.SendKeyMessage(text); return 0; });

                Assert.True(ui.WaitFor(() => box.Text == text), box.Text);
            }
        }
    }
}
