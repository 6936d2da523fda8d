/*
 * Entry point that runs the hidden FlipController form on the main thread, but only in the copy
 * that first creates the named mutex.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace FlipControllerWinForm
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool first;
            // Without a Global\ prefix the name is per session, so one copy can run in each
            // session; a later copy in the same session exits at once.
            using (Mutex mutex = new Mutex(true, "FlipController", out first))
            {
                if (first)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new FlipController());
                }
            }
        }
    }
}
