using System;
using System.Text;
using System.Windows.Forms;

namespace EvdaRio.Control
{
    /// <summary>
    /// Collects text for a TextBox and appends it in one go on each timer tick, so a burst of
    /// trace lines does not redraw the box line by line.
    /// </summary>
    public class TextBoxBuffer
    {
        /// <summary>
        /// Milliseconds between two appends.
        /// </summary>
        private const int FLUSH_INTERVAL = 200;

        private TextBox m_TextBox;
        private StringBuilder m_Buffer;
        private Timer m_Timer;

        public TextBoxBuffer(TextBox textBox)
        {
            m_TextBox = textBox;
            m_Buffer = new StringBuilder();

            m_Timer = new Timer();
            m_Timer.Interval = FLUSH_INTERVAL;
            m_Timer.Tick += new EventHandler(Timer_Tick);
        }

        public void Start()
        {
            m_Timer.Start();
        }

        public void Write(string msg)
        {
            lock (m_Buffer)
            {
                m_Buffer.Append(msg);
            }

            // After Shutdown, e.g. when a closed view is shown again, no timer runs, so the text
            // goes to the box at once.
            if (!m_Timer.Enabled && m_TextBox.IsHandleCreated)
            {
                Flush();
            }
        }

        public void Shutdown()
        {
            m_Timer.Stop();
            Flush();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Flush();
        }

        private void Flush()
        {
            string text;

            lock (m_Buffer)
            {
                text = m_Buffer.ToString();
                m_Buffer.Length = 0;
            }

            if (text.Length > 0)
            {
                m_TextBox.AppendText(text);
            }
        }
    }
}
