/*
 * Checks a web service for a newer build of the mobile application, installs it and then starts
 * it. On load the form reads AppPath and AppDevicePath from the Config.xml beside this executable
 * and starts timer1. Timer_Tick asks the service for the current version and compares it with the
 * ApplicationVersion in the installed Config.xml; GetCurrentVersionFromConfig looks in AppPath
 * first, then AppDevicePath. Timer_Tick then starts timer2. Timer2_Tick downloads and writes the
 * DLL, executable and config, stamps the new version, launches the executable and exits. The two
 * ticks share the service proxy, the version fields and the two location flags, so timer2 must
 * only run after timer1.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using G8CLSR1V21MOBILEWinCE.Properties;
using System.Reflection;
using System.Diagnostics;
namespace G8CLSR1V21MOBILEWinCE
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Created in Timer_Tick and reused by Timer2_Tick for the three downloads.
        /// </summary>
        EvtarenInstallerProxy.G8Installer.FileTransferService objFileTransferService;
        /// <summary>
        /// Version data returned by the service; only element 0 is compared with the installed
        /// version.
        /// </summary>
        string[] stringVersionInfo;
        string stringApplicationID;
        string stringUser;
        string stringComputer;
        string stringDomain;
        string stringStatus;
        string stringAppPath;
        string stringAppDevicePath;
        string[] stringResult;
        /// <summary>
        /// Set by GetCurrentVersionFromConfig when Config.xml is found only under AppDevicePath;
        /// Timer2_Tick then installs there without asking.
        /// </summary>
        Boolean boolDeviceUpdateFlag = false;
        /// <summary>
        /// Set when Config.xml exists under AppPath. Because of the else-branch, at most one of the
        /// two flags becomes true in a run.
        /// </summary>
        Boolean boolFlashUpdateFlag = false;

        /// <summary>
        /// One buffer reused for each download in turn; null means the service returned nothing for
        /// that file.
        /// </summary>
        Byte[] byteNewVersion;
        String stringOldVersion;
        String stringFilePath;
        String stringLaunchFilePath;

        public Form1()
        {
            try
            {
                InitializeComponent();
                // Fixed identity values sent with every service call in both timer ticks.
                stringApplicationID = "G8CLSR1V21MOBILE";
                stringUser = "ADMIN";
                stringComputer = "GSMOB001";
                stringDomain = "GSMOB001";
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e = null;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // A key missing from the config gives null here, and later concatenation treats
                // null as empty. For example, a null AppPath gives the path "\Config\Config.xml".
                stringAppPath = GetXml("AppPath");
                stringAppDevicePath = GetXml("AppDevicePath");
                // The update work is deferred to the timer, so it runs after the form and its
                // "Connecting..." label have been shown.
                timer1.Enabled = true;
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(e1.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e1 = null;
            }
        }

        /// <summary>
        /// Returns the installed ApplicationVersion, trying AppPath before AppDevicePath and
        /// setting the matching flag. It returns "NEW" when neither Config.xml exists and "" after
        /// showing an error. Either value normally differs from the service version, which sends
        /// Timer2_Tick down the update path.
        /// </summary>
        private string GetCurrentVersionFromConfig()
        {
            try
            {
                string file = stringAppPath + "\\Config\\Config.xml";
                // Collapses a doubled separator from joining paths. For example, "\Flash\" +
                // "\Config\Config.xml" gives "\Flash\\Config\Config.xml", which becomes
                // "\Flash\Config\Config.xml".
                file = file.Replace("\\\\", "\\");


                if (File.Exists(file))
                {
                    boolFlashUpdateFlag = true;
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources referenced by the document are not
                    // fetched during Load.
                    doc.XmlResolver = null;
                    doc.Load(file);
                    XmlNodeList nodeList = doc.SelectNodes("/configuration/appSettings");
                    System.Collections.Specialized.NameValueCollection list = new System.Collections.Specialized.NameValueCollection();
                    foreach (XmlNode node in nodeList)
                    {
                        foreach (XmlNode childNode in node.SelectNodes("*"))
                        {
                            // A child element without a key or value attribute throws here and
                            // ends in the catch. With a duplicate key, NameValueCollection joins
                            // the values with commas, e.g. "1.0,1.1", and that text is then
                            // compared as the version.
                            list.Add(childNode.Attributes["key"].Value, childNode.Attributes["value"].Value);
                        }
                    }
                    doc = null;
                    nodeList = null;
                    // Returns null when the file has no ApplicationVersion entry.
                    return (list["ApplicationVersion"]);
                }
                else
                {
                    if (File.Exists((stringAppDevicePath + "\\Config\\Config.xml").Replace("\\\\", "\\")))
                    {
                        boolDeviceUpdateFlag = true;
                        file = (stringAppDevicePath + "\\Config\\Config.xml").Replace("\\\\", "\\");
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(file);
                        XmlNodeList nodeList = doc.SelectNodes("/configuration/appSettings");
                        System.Collections.Specialized.NameValueCollection list = new System.Collections.Specialized.NameValueCollection();
                        foreach (XmlNode node in nodeList)
                        {
                            foreach (XmlNode childNode in node.SelectNodes("*"))
                            {
                                list.Add(childNode.Attributes["key"].Value, childNode.Attributes["value"].Value);
                            }
                        }
                        doc = null;
                        nodeList = null;
                        return (list["ApplicationVersion"]);
                    }
                    else
                    {
                        // Neither flag is set in this case, so Timer2_Tick will ask the user where
                        // to install.
                        return ("NEW");
                    }
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e = null;
                return ("");
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name, so the caller chooses the folder. Every
        /// appSettings child whose key is ApplicationVersion gets the new value; if there is none,
        /// the file is saved unchanged.
        /// </summary>
        private void SetCurrentVersionInConfig(string stringAppPath, string stringNewVersion)
        {
            string file = stringAppPath + "\\Config\\Config.xml";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                file = file.Replace("\\\\", "\\");
                doc.Load(file);
                XmlNodeList nodeList = doc.SelectNodes("/configuration/appSettings");
                foreach (XmlNode node in nodeList)
                {
                    foreach (XmlNode childNode in node.SelectNodes("*"))
                    {
                        if (childNode.Attributes["key"].Value == "ApplicationVersion")
                        {
                            childNode.Attributes["value"].Value = stringNewVersion;
                        }
                    }
                }
                doc.Save(file);
                doc = null;
                nodeList = null;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e = null;
            }
        }

        /// <summary>
        /// Static lookup in the Config.xml that sits in the running assembly's own folder, not in a
        /// Config subfolder. It returns null for a missing key and "" after showing an error.
        /// </summary>
        public static string GetXml(string stringKey)
        {
            try
            {
                string stringConfigFilePath = "";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                stringConfigFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                doc.Load(stringConfigFilePath + "\\Config.xml");
                XmlNodeList nodeList = doc.SelectNodes("/configuration/appSettings");
                System.Collections.Specialized.NameValueCollection list = new System.Collections.Specialized.NameValueCollection();
                foreach (XmlNode node in nodeList)
                {
                    foreach (XmlNode childNode in node.SelectNodes("*"))
                    {
                        list.Add(childNode.Attributes["key"].Value, childNode.Attributes["value"].Value);
                    }
                }
                doc = null;
                nodeList = null;
                return (list[stringKey]);
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e = null;
                return ("");
            }
        }

        /// <summary>
        /// Reads the assembly version of PrinterSample.exe under AppPath; returns "" when the load
        /// fails.
        /// </summary>
        private string GetCurrentVersion()
        {
            String strVersion = "";
            string strFile = "";
            strFile = stringAppPath + "\\PrinterSample.exe";
            try
            {
                Assembly SampleAssembly = Assembly.LoadFrom(strFile.Replace("\\\\", "\\"));
                if (SampleAssembly != null)
                {
                    strVersion = SampleAssembly.GetName().Version.ToString();
                }
                SampleAssembly = null;
                return strVersion;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e = null;
                return "";
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Disabled first, so the tick does not fire again while the blocking web-service
                // call runs.
                timer1.Enabled = false;
                stringResult = new string[3];
                string stringWebServiceURL = GetXml("ServiceURL");
                objFileTransferService = new EvtarenInstallerProxy.G8Installer.FileTransferService(stringWebServiceURL);
                // The out argument replaces the array allocated just above with whatever the
                // service returns.
                stringVersionInfo = objFileTransferService.GetVersionNumberR1V1(stringApplicationID, stringUser, stringComputer, stringDomain, out stringStatus, out stringResult);
                stringOldVersion = GetCurrentVersionFromConfig();
                // Only changes the label; Timer2_Tick makes the comparison again to decide on the
                // update.
                if (stringVersionInfo[0] != stringOldVersion)
                {
                    this.lblCheck.Text = "Update...";
                }
                // Starting a second timer lets the "Update..." label paint before the downloads
                // begin.
                timer2.Enabled = true;
            }
            catch (System.Exception e1)
            {
                MessageBox.Show(e1.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e1 = null;
                Cursor.Current = Cursors.Default;
                // A failure in the first stage closes the application without launching anything.
                Application.Exit();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Timer2_Tick(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                timer2.Enabled = false;
                stringResult = new string[3];

                if (stringVersionInfo[0] != stringOldVersion)
                {
                    Cursor.Current = Cursors.Default;
                    // Chooses the target folder. The device flag selects AppDevicePath. The flash
                    // flag keeps AppPath without asking. With neither flag, the user is asked, and
                    // No is the default button, which keeps AppPath.
                    if (boolDeviceUpdateFlag == true)
                    {
                        stringAppPath = stringAppDevicePath;
                    }
                    else if (boolFlashUpdateFlag == false)
                    {
                        DialogResult deviceInstallRes = MessageBox.Show("Do you want to Install the Application in Device? ", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                        if (deviceInstallRes == DialogResult.Yes)
                        {
                            stringAppPath = stringAppDevicePath;
                        }
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    // Downloads run in a fixed order: DLL, executable, config. A null result skips
                    // writing that file, and the remaining downloads still run.
                    byteNewVersion = objFileTransferService.DownloadMobileAppDll(stringApplicationID, stringComputer, stringDomain, stringUser, out stringStatus, out stringResult);
                    if (byteNewVersion != null)
                    {
                        stringFilePath = stringAppPath + "\\Evtaren.CLS_Mobile.Proxy.dll";
                        stringFilePath = stringFilePath.Replace("\\\\", "\\");
                       
                        if (File.Exists(stringFilePath))
                        {
                            File.Delete(stringFilePath);
                        }
                        // Creates the folder for a first install into a location that does not
                        // exist yet.
                        if (!Directory.Exists(stringAppPath.Replace("\\\\", "\\")))
                        {
                            Directory.CreateDirectory(stringAppPath.Replace("\\\\", "\\"));
                        }
                        FileStream stream = new FileStream(stringFilePath, FileMode.Create);
                        stream.Write(byteNewVersion, 0, byteNewVersion.Length);
                        stream.Close();
                        stream = null;
                    }
                    byteNewVersion = objFileTransferService.DownloadMobileApp(stringApplicationID, stringComputer, stringDomain, stringUser, out stringStatus, out stringResult);
                    if (byteNewVersion != null)
                    {
                        stringFilePath = stringAppPath + "\\G8CLSR1V21MOBILE.exe";
                        stringFilePath = stringFilePath.Replace("\\\\", "\\");
                      
                        if (File.Exists(stringFilePath))
                        {
                            File.Delete(stringFilePath);
                        }
                        if (!Directory.Exists(stringAppPath.Replace("\\\\", "\\")))
                        {
                            Directory.CreateDirectory(stringAppPath.Replace("\\\\", "\\"));
                        }
                        FileStream stream = new FileStream(stringFilePath, FileMode.Create);
                        stream.Write(byteNewVersion, 0, byteNewVersion.Length);
                        stream.Close();
                        stream = null;
                    }
                    byteNewVersion = objFileTransferService.DownloadMobileAppConfigFile(stringApplicationID, stringComputer, stringDomain, stringUser, out stringStatus, out stringResult);
                    if (byteNewVersion != null)
                    {
                        stringFilePath = stringAppPath + "\\Config\\Config.xml";
                        stringFilePath = stringFilePath.Replace("\\\\", "\\");

                        if (File.Exists(stringFilePath))
                        {
                            File.Delete(stringFilePath);
                        }
                        // The config goes one level deeper, so its Config subfolder is checked
                        // separately from the application folder.
                        if (!Directory.Exists((stringAppPath + "\\Config").Replace("\\\\", "\\")))
                        {
                            Directory.CreateDirectory((stringAppPath + "\\Config").Replace("\\\\", "\\"));
                        }
                        FileStream stream = new FileStream(stringFilePath, FileMode.Create);
                        stream.Write(byteNewVersion, 0, byteNewVersion.Length);
                        stream.Close();
                        stream = null;
                    }
                    // Overwrites whatever version the downloaded config carried with the service's
                    // version. If no config exists in the folder, SetCurrentVersionInConfig shows
                    // its error and the launch still goes ahead.
                    SetCurrentVersionInConfig(stringAppPath, stringVersionInfo[0]);
                }
                // Launches from the folder chosen above, or from AppPath when no update happened.
                stringLaunchFilePath = stringAppPath + "\\G8CLSR1V21MOBILE.exe";
                stringLaunchFilePath = stringLaunchFilePath.Replace("\\\\", "\\");
                if (!File.Exists(stringLaunchFilePath))
                {
                    // Re-reads AppDevicePath from the local config rather than using the field.
                    // This covers the case where the executable is not in AppPath, e.g. after a
                    // device install on an earlier run.
                    stringLaunchFilePath = GetXml("AppDevicePath") + "\\G8CLSR1V21MOBILE.exe";
                    stringLaunchFilePath = stringLaunchFilePath.Replace("\\\\", "\\");
                }
                Process process = new Process();
                process.StartInfo.FileName = stringLaunchFilePath;
                process.Start();
                // Closes this form's message loop once the installed application has been started.
                Application.Exit();
                process.WaitForExit();
            }
            catch (System.Exception e1)
            {
                // Any failure in the second stage, including a download or file write, closes the
                // application without launching.
                MessageBox.Show(e1.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                e1 = null;
                Cursor.Current = Cursors.Default;
                Application.Exit();
            }
        }
    }
}
