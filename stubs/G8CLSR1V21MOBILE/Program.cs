// Stand-in for the mobile app G8CLSR1V21MOBILE that the updater installs and launches:
// it prints one line naming itself and the folder it runs from, then exits.
using System;
using System.IO;
using System.Reflection;

namespace G8CLSR1V21MOBILE
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("G8CLSR1V21MOBILE stand-in running from " + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }
    }
}
