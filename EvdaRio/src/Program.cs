/*
 * Runs the main window with tracing, but only if no other process already holds a mutex named
 * after this assembly.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;

using EvdaRioLib.Util;
using EvdaRioLib.Diagnostics;

namespace EvdaRio
{
    /// <summary>
    /// 응용 프로그램의 주 진입점입니다.
    /// </summary>
    static class Program
    {
        private const string LOG_PATH = "Log";

        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool _isNewInstance = false;
            string _mutexName = AssemUtil.GetName(Assembly.GetExecutingAssembly());
            // Taking ownership at creation leaves _isNewInstance false when another running
            // instance holds that name, so a second launch exits at once.
            Mutex _mutex = new Mutex(true, _mutexName, out _isNewInstance);

            // 프로그램 중복 실행 방지
            if (_isNewInstance)
            {
                ATrace.StartUp(Assembly.GetExecutingAssembly(), LOG_PATH);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainFrame());

                ATrace.Shutdown();
            }

            // Keeps the mutex alive until Main returns, so garbage collection cannot release it
            // while the window runs.
            GC.KeepAlive(_mutex);
        }
    }
}
