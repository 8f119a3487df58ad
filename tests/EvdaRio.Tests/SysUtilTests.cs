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
            // Shift for {+}): there only plain text is tried.
            string text = (Type.GetType("Mono.Runtime") == null) ? "A+b^c%d~e(f)g{h}i[j]1" : "Scan 0001";
            var box = new TextBox();

            using (var ui = new UiThread(() => { var form = new Form(); form.Controls.Add(box); return form; }))
            {
                ui.Invoke(() => { ui.Form.Activate(); box.Focus(); SysUtil.SendKeyMessage(text); return 0; });

                Assert.True(ui.WaitFor(() => box.Text == text), box.Text);
            }
        }
    }
}
