using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using G8CLSR1V21MOBILEWinCE;
using MobileAppStartup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stand-in server of stubs/ on a free port, serving stubs/apps.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
        /// <summary>
        /// Four folders up from the test binaries is taken as the folder holding stubs/apps, so the
        /// tests depend on where the build puts its output.
        /// </summary>
        public static readonly string Apps = Path.GetFullPath(Path.Combine(Bin, "../../../../stubs/apps"));
        public readonly string Url;
        readonly Process server;

        public StandInServer()
        {
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            // Output is redirected and drained asynchronously on the next line, so the server's
            // logging of each request cannot fill the pipe and stall it.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "FileTransferService.exe") + "\" " + port + " \"" + Apps + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            server.BeginOutputReadLine();
            // Polls up to 100 times with 100 ms pauses, about ten seconds; if the port never
            // accepts, the constructor still returns and the tests fail at their first request.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system pick an unused port; it is read back and released so that the
            // caller can bind it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // Runs once, when the fixture is disposed after all tests of the class.
            server.Kill();
        }
    }

    public class JobTests : IClassFixture<StandInServer>
    {
        const string AppID = "G8CLSR1V21MOBILE";
        readonly StandInServer server;
        readonly string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public JobTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void ServiceExists_SucceedsOnlyWhenTheSiteAnswers200()
        {
            string message;
            Assert.True(Startup.ServiceExists(server.Url + "/Mobilesetup/", true, out message));
            Assert.Equal("SUCCESS", message);
            Assert.False(Startup.ServiceExists(server.Url + "/Missing/", true, out message));
            Assert.Equal("FAILED", message);
            // A port that was just released has no listener, so the connection fails and
            // ServiceExists must still report FAILED.
            Assert.False(Startup.ServiceExists("http://127.0.0.1:" + StandInServer.FreePort() + "/Mobilesetup/", true, out message));
            Assert.Equal("FAILED", message);
        }

        [Fact]
        public void GetXml_ReadsTheConfigBesideTheUpdater()
        {
            Assert.Equal("http://apps.mobilehost.example/Mobilesetup/FileTransferService.asmx", Form1.GetXml("ServiceURL"));
            Assert.Null(Form1.GetXml("NoSuchKey"));
        }

        [Fact]
        public void Updater_InstallsTheServedVersionOverAnOlderOneAndLaunchesIt()
        {
            string device = Path.Combine(temp, "device");
            Install(device, "1.0.0.0", false);
            string updater = InstallUpdater(Path.Combine(temp, "updater"), device);

            string output = RunMono(updater, temp, null);

            string served = Path.Combine(StandInServer.Apps, AppID);
            Assert.Equal(File.ReadAllBytes(Path.Combine(served, "G8CLSR1V21MOBILE.exe")), File.ReadAllBytes(Path.Combine(device, "G8CLSR1V21MOBILE.exe")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(served, "Evtaren.CLS_Mobile.Proxy.dll")), File.ReadAllBytes(Path.Combine(device, "Evtaren.CLS_Mobile.Proxy.dll")));
            Assert.Contains("value=\"2.0.0.0\"", File.ReadAllText(Path.Combine(device, "Config", "Config.xml")));
            Assert.Contains("G8CLSR1V21MOBILE stand-in", output);
        }

        [Fact]
        public void Updater_LaunchesACurrentInstallWithoutDownloading()
        {
            string device = Path.Combine(temp, "device");
            // Same version as served, and the exe is present; Install never writes the dll, so its
            // absence afterwards shows nothing was downloaded.
            Install(device, "2.0.0.0", true);
            string updater = InstallUpdater(Path.Combine(temp, "updater"), device);

            string output = RunMono(updater, temp, null);

            Assert.False(File.Exists(Path.Combine(device, "Evtaren.CLS_Mobile.Proxy.dll")));
            Assert.Contains("G8CLSR1V21MOBILE stand-in", output);
        }

        [Fact]
        public void Startup_StartsTheUpdaterOnceTheSiteAnswers()
        {
            string device = Path.Combine(temp, "device");
            Install(device, "2.0.0.0", true);
            // The startup program is expected to find the updater at this fixed absolute path, so
            // this test writes outside its temp folder.
            InstallUpdater("/EVTAREN/G8CLSR1V21MOBILEWinCE", device);

            string output = RunMono(Path.Combine(StandInServer.Bin, "MobileAppStartup.exe"), "/", server.Url);

            Assert.Contains("G8CLSR1V21MOBILE stand-in", output);
        }

        /// <summary>
        /// An install of the app at a version, with or without its exe.
        /// </summary>
        void Install(string folder, string version, bool withApp)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Config"));
            string served = Path.Combine(StandInServer.Apps, AppID);
            File.WriteAllText(Path.Combine(folder, "Config", "Config.xml"), File.ReadAllText(Path.Combine(served, "Config.xml")).Replace("2.0.0.0", version));
            if (withApp)
            {
                File.Copy(Path.Combine(served, "G8CLSR1V21MOBILE.exe"), Path.Combine(folder, "G8CLSR1V21MOBILE.exe"));
            }
        }

        /// <summary>
        /// The built updater with a Config.xml that points at the folders under test and the stand-in server.
        /// </summary>
        string InstallUpdater(string folder, string device)
        {
            Directory.CreateDirectory(folder);
            string updater = Path.Combine(folder, "G8CLSR1V21MOBILEWinCE.exe");
            File.Copy(Path.Combine(StandInServer.Bin, "G8CLSR1V21MOBILEWinCE.exe"), updater, true);
            File.WriteAllText(Path.Combine(folder, "Config.xml"), "<configuration><appSettings>"
                + "<add key=\"AppPath\" value=\"" + Path.Combine(temp, "flash") + "\" />"
                + "<add key=\"AppDevicePath\" value=\"" + device + "\" />"
                + "<add key=\"ServiceURL\" value=\"" + server.Url + "/Mobilesetup/FileTransferService.asmx\" />"
                + "</appSettings></configuration>");
            return updater;
        }

        /// <summary>
        /// Runs a program as the README does and gives its output; it must end, with exit code 0, within a minute.
        /// </summary>
        static string RunMono(string exe, string workingDirectory, string httpProxy)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workingDirectory };
            // MONO_IOMAP=all has Mono ignore case and backslash differences in file paths, which
            // the programs under test need when they run on a case-sensitive file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (httpProxy != null)
            {
                start.EnvironmentVariables["http_proxy"] = httpProxy;
            }
            using (Process process = Process.Start(start))
            {
                // Reading starts before the wait, because a child that fills the output pipe would
                // otherwise block and never exit.
                var output = process.StandardOutput.ReadToEndAsync();
                bool ended = process.WaitForExit(60000);
                if (!ended)
                {
                    // A program that hangs is killed so that it does not outlive the test; the
                    // assertion below then fails.
                    process.Kill();
                }
                Assert.True(ended, exe + " did not end within a minute");
                Assert.Equal(0, process.ExitCode);
                return output.Result;
            }
        }
    }
}
