/*
 * Shows ATrace output in a read-only text box and lets the user change the global trace level. The
 * constructor subscribes to ATrace.OutputLog, Load starts the TextBoxBuffer, FormClosing shuts it
 * down and FormClosed unsubscribes, so lines arrive only while the form exists and are written
 * through the buffer.
 */
using System;
using System.Windows.Forms;

using EvdaRio.Control;
using EvdaRioLib.Diagnostics;

namespace EvdaRio
{
    public partial class LogView : Form
    {
        private const string TAG = "LogView";
        private const int    INFO = 2;

        private ATrace.OutputLogEventHandler m_fnOutputLog;
        private TextBoxBuffer m_LogBuffer;

        public LogView()
        {
            InitializeComponent();

            m_LogBuffer = new TextBoxBuffer(txtLog);
            m_fnOutputLog = new ATrace.OutputLogEventHandler(OutputLog);
            ATrace.OutputLog += m_fnOutputLog;
            ATrace.WriteLine(TAG, INFO, "INFO. $LogView()");
        }

        private void LogView_Load(object sender, EventArgs e)
        {
            m_LogBuffer.Start();
            // A level above 5 is shown as 5. Setting SelectedIndex raises SelectedIndexChanged, so
            // a level of 7 is also written back to ATrace as 5.
            cbLevel.SelectedIndex = ((ATrace.Level > 5) ? (5) : ATrace.Level);
        }

        private void LogView_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_LogBuffer.Shutdown();
        }

        private void LogView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A closed view takes no more trace lines, so it can be let go.
            ATrace.OutputLog -= m_fnOutputLog;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            txtLog.Clear();
        }

        private void cbLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            ATrace.Level = cbLevel.SelectedIndex;
        }

        /// <summary>
        /// Trace lines can come from any thread. Invoke reruns this same handler on the UI thread
        /// and blocks the caller until that line is written.
        /// </summary>
        private void OutputLog(string msg)
        {
            if (txtLog.InvokeRequired)
            {
                txtLog.Invoke(m_fnOutputLog, new object[] { msg });
                return;
            }

            m_LogBuffer.Write(msg);
        }
    }
}
