using LannoBex.Common.Api;
using LannoBex.Common.Constant;
using LannoBex.Common.Helper;
using LannoBex.Common.Model;
using LannoBex.Tool.MessageTrackingLog.Forms;
using System;
using System.Windows.Forms;


namespace LannoBex.Tool.MessageTrackingLog
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must come before the first window is created, because
            // SetCompatibleTextRenderingDefault throws otherwise.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
