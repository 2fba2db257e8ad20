/*
 * Polls an HTTP address until it answers with status OK, then launches a local executable and
 * waits for it to end. When the form loads, Startup_Load calls ServiceExists, which reports
 * "SUCCESS" or "FAILED" through its out string. On failure it sleeps one second, increments
 * intRetryCount and calls itself again, exiting the application once the counter reaches
 * intTotalRetryCount. The connection flag, retry counter and executable path are fields shared
 * across these repeated calls.
 */
using System;
using System.Windows.Forms;
using System.Net;

namespace MobileAppStartup
{
    public class Startup : Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Executable started once the service answers; File.Exists is checked before it is
        /// launched.
        /// </summary>
        private string stringFilePath = @"\EVTAREN\G8CLSR1V21MOBILEWinCE\G8CLSR1V21MOBILEWinCE.exe";
        private string stringURL = "http://apps.mobilehost.example/Mobilesetup/";
        private bool boolConnectionState;
        private int intRetryCount;
        /// <summary>
        /// With 60, the check runs at counts 0 through 60, so up to 61 attempts, each taking up to
        /// 10 seconds plus a one-second sleep after a failure.
        /// </summary>
        private int intTotalRetryCount = 60;

        public Startup()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "Startup";
            this.Text = "Startup";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Startup_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each retry re-enters this method directly, so all attempts run on the UI thread inside
        /// the form's Load event.
        /// </summary>
        private void Startup_Load(object sender, EventArgs e)
        {
            string stringErrorMessage = "";
            System.Diagnostics.Process myProcess;

            try
            {
                if (boolConnectionState == false)
                {
                    // The outcome is taken from the out string, which is exactly "SUCCESS" only
                    // for an HTTP 200 response.
                    ServiceExists(stringURL, true, out stringErrorMessage);

                    if (stringErrorMessage != "SUCCESS")
                    {
                        // Equality is enough because the counter starts at zero and grows by
                        // exactly one per failed attempt.
                        if (intRetryCount == intTotalRetryCount)
                        {
                            Application.Exit();
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1000);
                            intRetryCount = intRetryCount + 1;
                            Startup_Load(null, null);
                        }
                    }
                    else
                    {
                        Application.Exit();

                        if (System.IO.File.Exists(stringFilePath) == true)
                        {
                            boolConnectionState = true;
                            myProcess = new System.Diagnostics.Process();
                            myProcess.StartInfo.FileName = stringFilePath;
                            myProcess.Start();
                            // Blocks this thread until the launched program exits.
                            myProcess.WaitForExit();
                        }
                    }
                }
                else
                {
                    Application.Exit();

                    if (System.IO.File.Exists(stringFilePath) == true)
                    {
                        boolConnectionState = true;
                        myProcess = new System.Diagnostics.Process();
                        myProcess.StartInfo.FileName = stringFilePath;
                        myProcess.Start();
                        myProcess.WaitForExit();
                    }
                }
            }
            catch (Exception myException)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own.
                MessageBox.Show((myException.InnerException ?? myException).Message);
                Application.Exit();
            }
            finally
            {
                stringErrorMessage = "";
                stringFilePath = "";
                myProcess = null;
            }
        }

        /// <summary>
        /// Returns true when a response arrives without an exception and false on any exception,
        /// and sets the out string to "SUCCESS" or "FAILED".
        /// </summary>
        public static bool ServiceExists(string stringURL, bool boolthrowExceptions, out string stringErrorMessage)
        {
            stringErrorMessage = string.Empty;

            try
            {
                HttpWebRequest myHttpRequest = WebRequest.Create(stringURL) as HttpWebRequest;
                // Timeout is in milliseconds, so each probe waits at most 10 seconds.
                myHttpRequest.Timeout = 10000;

                // GetResponse throws WebException for error status codes, so those end in the
                // catch; the check below handles other non-200 responses such as 204.
                using (var myHttpResponse = myHttpRequest.GetResponse() as HttpWebResponse)
                {
                    if (myHttpResponse.StatusCode != HttpStatusCode.OK)
                    {
                        stringErrorMessage = "FAILED";
                    }
                    else
                    {
                        stringErrorMessage = "SUCCESS";
                    }
                }
            }
            catch (WebException myException)
            {
                stringErrorMessage = myException.Message;
                // Overwrites the message, so callers only ever see "SUCCESS" or "FAILED".
                stringErrorMessage = "FAILED";
                return false;
            }
            catch (Exception myException)
            {
                stringErrorMessage = myException.Message;
                stringErrorMessage = "FAILED";
                return false;
            }

            return true;
        }
    }
}
