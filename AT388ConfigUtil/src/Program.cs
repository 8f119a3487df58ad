using System;
using System.Reflection;
using System.Windows.Forms;

using EvdaRioLib.Diagnostics;

namespace AT388ConfigUtil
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
            ATrace.StartUp(Assembly.GetExecutingAssembly(), LOG_PATH);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());

            ATrace.Shutdown();
        }
    }
}
