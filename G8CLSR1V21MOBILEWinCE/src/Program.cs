using System;
using System.Windows.Forms;
namespace G8CLSR1V21MOBILEWinCE
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Blocks until Form1 closes, and the application ends when it returns.
            Application.Run(new Form1());
        }
    }
}
