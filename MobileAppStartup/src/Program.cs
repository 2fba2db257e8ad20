using System;
using System.Windows.Forms;
namespace MobileAppStartup
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            try
            {
                Application.Run(new Startup());
            }
            catch (ObjectDisposedException)
            {
                // Under Mono, Run throws this once Startup_Load has called Application.Exit() on the
                // maximized form; its work is done by then.
            }
        }
    }
}
