using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvdaRioLib.Diagnostics;

namespace EvdaRio.Tests
{
    /// <summary>
    /// Runs a form with its own message loop on an STA thread, as Application.Run does in the
    /// program, and returns once the form has loaded.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private readonly Thread m_Thread;

        public UiThread(Func<Form> create)
        {
            DetachTraceViews();

            var loaded = new ManualResetEventSlim();
            m_Thread = new Thread(() =>
            {
                Form = create();
                Form.Load += (s, e) => loaded.Set();
                Application.Run(Form);
            });
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.IsBackground = true;
            m_Thread.Start();

            if (!loaded.Wait(Timeout))
                throw new TimeoutException("the form did not load");
        }

        public Form Form { get; private set; }

        /// <summary>
        /// The LogView that each MainFrame makes is hidden, not closed, and stays a listener of
        /// ATrace after its form's thread has ended: the views of earlier tests are let go here.
        /// </summary>
        public static void DetachTraceViews()
        {
            typeof(ATrace).GetField("OutputLog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public T Field<T>(string name)
        {
            return (T)Form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public T Invoke<T>(Func<T> call)
        {
            return (T)Form.Invoke(call);
        }

        /// <summary>
        /// Waits, bounded, until the condition holds on the form's thread.
        /// </summary>
        public bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(() => Invoke(condition), Timeout);
        }

        public void Dispose()
        {
            Form.BeginInvoke(new Action(Form.Close));
            if (!m_Thread.Join(Timeout))
                throw new TimeoutException("the form did not close");
        }
    }
}
