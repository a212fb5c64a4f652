/*
 * A borderless WinForms splash form that, when it loads, checks the registry for SQL Server
 * Express LocalDB and .NET Framework 4.5. It downloads and runs whichever installers are missing,
 * then downloads and runs the product executable. The steps are chained through WebClient
 * completion handlers: the load handler (or LocalDBInstallation) starts the LocalDB MSI download,
 * Completed/Completed64 run it and call dotnetversiondownload, and Completeddotnet runs the .NET
 * setup and calls Projectinstallation. Projectinstallation rescans the registry and either goes
 * back to a component that is still missing or fetches the product, whose handler Completedproject
 * runs it and exits. LocalDB and Netframework hold the scan results, LocalDBInstall and
 * NetframeworkInstall record failed attempts, and progressComp splits one progress bar into thirds
 * across the phases.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Management;
using System.Net;

using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Threading;


namespace Melverex
{
    /// <summary>
    /// Nothing runs until the Load event, which InitializeComponent wires to landpagesample_Load.
    /// The public methods are the later steps, and the download handlers call back into them.
    /// </summary>
    public class PelreRenInstall : Form
    {
        #region Script to Install SQL Server LocaLDB and Sample Database


        /// <summary>
        /// "Proceed" means no Uninstall entry whose display name contains "Express LocalDB" was
        /// found, and "Cancel" means one was. Both the load handler and Projectinstallation rewrite
        /// this value with each scan.
        /// </summary>
        public string LocalDB;
        /// <summary>
        /// Set to "Cancel" when the Uninstall scan finds a .NET Framework entry whose version text
        /// contains 4.5, or when GetVersionFromRegistry reports the Full profile at 4.5 or later;
        /// otherwise it stays "Proceed".
        /// </summary>
        public string Netframework;
        /// <summary>
        /// Starts as "Yes" and becomes "No" when the LocalDB download fails, the MSI exits with a
        /// non-zero code, or its handler throws. Projectinstallation only sends control back to
        /// LocalDBInstallation while this is still "Yes", so a failed attempt is not repeated.
        /// </summary>
        public string LocalDBInstall;
        /// <summary>
        /// Starts as "Yes" and becomes "No" when the .NET download fails, the setup exits with a
        /// non-zero code, or Completeddotnet throws. Projectinstallation only calls
        /// dotnetversiondownload again while this is still "Yes".
        /// </summary>
        public string NetframeworkInstall;
        /// <summary>
        /// Set to "No" by Completedproject when the product download reports an error.
        /// </summary>
        public string ProductInstall;
        /// <summary>
        /// Each download step assigns a new client here, attaches its own completion handler and
        /// ProgressChanged, and starts an asynchronous download.
        /// </summary>
        WebClient webClient;

        private PictureBox pictureBox1;
        private Label lblname;
        private Label labelDownloaded;
        private Label labelPerc;
        private Label labelSpeed;
        private ProgressBar progressBar1;

        /// <summary>
        /// Started just before each download and reset in every completion handler, so
        /// ProgressChanged measures the speed of the current download only.
        /// </summary>
        Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Base percentage of the current phase on the 0–100 bar. It is 0 for a LocalDB download
        /// started from the load handler, 33 once dotnetversiondownload runs, and 67 once
        /// Projectinstallation runs.
        /// </summary>
        private int progressComp = 0;
        /// <summary>
        /// The current download's own percentage divided by 3. ProgressChanged adds it to
        /// progressComp, so each phase fills about a third of the bar.
        /// </summary>
        private int CurrentprogressComp = 0;

        private IContainer components = null;


        /// <summary>
        /// Hides the speed, size, percentage and progress-bar controls until the first progress
        /// event shows them. It also sets every flag so that each component counts as missing and
        /// each install as allowed until the load handler's registry scan decides otherwise.
        /// </summary>
        public PelreRenInstall()
        {
            
            InitializeComponent();
            labelDownloaded.Visible = false;
            progressBar1.Visible = false;
            labelSpeed.Visible = false;
            labelPerc.Visible = false;
            LocalDB = "Proceed";
            Netframework = "Proceed";

            LocalDBInstall = "Yes";
            NetframeworkInstall = "Yes";
            ProductInstall = "Yes";
            
        }

        /// <summary>
        /// Completion handler for the 32-bit LocalDB download. On success it runs SqlLocaLDB.MSI
        /// from the assembly folder and waits for it to finish. After an error or a failure it
        /// records the failure. Either way it moves on to dotnetversiondownload, except when the
        /// download was cancelled.
        /// </summary>
        void Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                sw.Reset();
                // A cancelled download only shows a message. Nothing in this branch calls the next
                // step, so the chain stops here.
                if (e.Cancelled)
                {
                    MessageBox.Show("Download has been canceled.");
                }
                else
                {
                    // A failed download counts as a failed LocalDB install. Setting "No" keeps
                    // Projectinstallation from routing back to LocalDBInstallation.
                    if (e.Error != null)
                    {
                        LocalDBInstall = "No";

                        Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                        objnew.createerrorlogfiles();
                        // The log folder is the parent of Application.StartupPath plus Logs. For
                        // example, a startup path ending in \App\bin gives \App\Logs.
                        objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", e.Error.Message);

                        dotnetversiondownload();


                    }
                    else
                    {
                        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // Process.Start on an .MSI path goes through the shell, which opens the
                        // file with the program registered for that file type.
                        var process = Process.Start(path + "\\SqlLocaLDB.MSI");
                        //Waits until the install file finishes installing.
                        while (process.HasExited == false)
                        {
                            // WebClient raises this handler on the UI thread, so DoEvents keeps
                            // the form painting and responsive while the loop polls for the
                            // installer's exit every 250 ms.
                            Application.DoEvents();
                            Thread.Sleep(250);

                        }
                        // A non-zero exit code marks LocalDB as failed. The .NET step still
                        // follows.
                        if (process.ExitCode != 0)
                            LocalDBInstall = "No";
                        process.Dispose();
                        dotnetversiondownload();


                    }
                }

            }
            catch (Exception objex)
            {
                // Any exception, for example the MSI file missing or failing to start, is treated
                // as a failed LocalDB install. It is logged, and the chain still continues to the
                // .NET step.
                LocalDBInstall = "No";
                Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                objnew.createerrorlogfiles();
                objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", objex.Source.Length + objex.StackTrace + objex.Message);

                dotnetversiondownload();

            }
        }

        /// <summary>
        /// Walks the subkeys under NDP whose names start with "v". It returns "Installed" when it
        /// finds a Full subkey with Install "1", no SP value, and a Version that compares ordinally
        /// at or above "4.5"; otherwise it returns "". The Console lines only write text and do not
        /// affect the result.
        /// </summary>
        public string GetVersionFromRegistry()
        {
            //Script to check registry key for .net 4.5 installation
            string version = "";

            // Opens the registry key for the .NET Framework entry.
            using (RegistryKey ndpKey =
                Registry.LocalMachine.
                OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // Only version keys whose names begin with "v" are examined; other subkeys
                    // under NDP are skipped.
                    if (versionKeyName.StartsWith("v"))
                    {

                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        if (install == "")
                        {
                            //no install info, must be later.
                            Console.WriteLine(versionKeyName + "  " + name);
                        }
                        else
                        {
                            if (sp != "" && install == "1")
                            {
                                Console.WriteLine(versionKeyName + "  " + name + "  SP" + sp);
                            }
                        }

                        // A version key that carries its own Version value is skipped here. Only
                        // keys without one have their subkeys checked.
                        if (name != "")
                        {
                            continue;
                        }
                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            name = (string)subKey.GetValue("Version", "");
                            // sp is refreshed only when the subkey has a Version value; otherwise
                            // it keeps the SP text read from the parent key.
                            if (name != "")
                                sp = subKey.GetValue("SP", "").ToString();
                            install = subKey.GetValue("Install", "").ToString();
                            if (install == "")
                            {
                                //no install info, must be later.
                                Console.WriteLine(versionKeyName + "  " + name);
                            }
                            else
                            {
                                // Entries that have both an SP value and Install "1" land in this
                                // empty branch. So only entries without an SP value can produce
                                // "Installed".
                                if (sp != "" && install == "1")
                                {
                                }
                                else if (install == "1")
                                {
                                    // Ordinal comparison works character by character. "4.5.51209"
                                    // starts with "4.5" and is longer, so it is positive and
                                    // counts. "4.8.04084" counts because '8' > '5'. "4.0.30319"
                                    // does not count because '0' < '5'.
                                    if (subKeyName.Equals("Full", StringComparison.OrdinalIgnoreCase) && string.CompareOrdinal(name, "4.5") >= 0)
                                    {
                                       
                                        version = "Installed";
                                       
                                    }

                                }
                            }
                        }
                    }
                }
            }


            

            return version;
        }

        /// <summary>
        /// Completion handler for the 64-bit LocalDB download. It follows the same steps as
        /// Completed but runs SqlLocalDB64bit.MSI, and it also continues to dotnetversiondownload
        /// on every path except cancellation.
        /// </summary>
        void Completed64(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                sw.Reset();
                // A cancelled download only shows a message, and the chain stops here.
                if (e.Cancelled)
                {
                    MessageBox.Show("Download has been canceled.");
                }
                else
                {
                    if (e.Error != null)
                    {
                        // A failed download marks LocalDB as failed so that Projectinstallation
                        // does not route back to LocalDBInstallation.
                        LocalDBInstall = "No";
                        Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                        objnew.createerrorlogfiles();
                        objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", e.Error.Message);

                        dotnetversiondownload();


                    }
                    else
                    {
                        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                        var process = Process.Start(path + "\\SqlLocalDB64bit.MSI");

                        

                        //Waits until the install file finishes installing.
                        while (process.HasExited == false)
                        {
                            // The handler runs on the UI thread; DoEvents keeps the form
                            // repainting during the 250 ms polling loop.
                            Application.DoEvents();
                            Thread.Sleep(250);

                        }
                        // A non-zero exit code marks LocalDB as failed; the .NET step still runs
                        // next.
                        if (process.ExitCode != 0)
                            LocalDBInstall = "No";
                        process.Dispose();
                        dotnetversiondownload();


                    }
                }

            }
            catch (Exception objex)
            {
                // An exception counts as a failed LocalDB install. It is logged and the chain
                // moves on to .NET.
                LocalDBInstall = "No";
               Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                objnew.createerrorlogfiles();
                objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", objex.Source.Length + objex.StackTrace + objex.Message);

                dotnetversiondownload();

            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Sends a HEAD request with a 30-second timeout and returns true only when GetResponse
        /// returns. GetResponse throws a WebException for error status codes, timeouts and name
        /// failures, and each of these yields false.
        /// </summary>
        public static bool URLExists(string url)
        {
            bool result = false;

            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Timeout = 30000; // miliseconds
            webRequest.Method = "HEAD";

            HttpWebResponse response = null;

            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
                result = true;
            }
            catch
            {
            }
            finally
            {
                // The response is closed in finally, so the connection is released after a
                // successful probe.
                if (response != null)
                {
                    response.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Shared progress handler for all three downloads. It shows the hidden controls and
        /// updates speed, combined percentage and size from the current download's event data.
        /// </summary>
        void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

            labelDownloaded.Visible = true;
            progressBar1.Visible = true;
            labelSpeed.Visible = true;
            labelPerc.Visible = true;
            // Speed is kilobytes received divided by the stopwatch's seconds. For example,
            // 2,048,000 bytes after 4 s gives 2000 / 4 = 500.00 kb/s.
            labelSpeed.Text = string.Format("{0} kb/s", (e.BytesReceived / 1024d / sw.Elapsed.TotalSeconds).ToString("0.00"));
            progressBar1.Maximum = 100;
            // Integer division maps each download onto a third of the bar. At 50% during the .NET
            // phase, 50 / 3 = 16 and 33 + 16 = 49%. At 100% during the product phase, 67 + 33 =
            // 100, which equals Maximum.
            CurrentprogressComp = e.ProgressPercentage / 3;
            progressBar1.Value = (progressComp + CurrentprogressComp);
            int pprogress = progressComp + CurrentprogressComp;
            labelPerc.Text = pprogress + "%";
            // Byte counts are shown in megabytes. For example, 52,428,800 bytes / 1024 / 1024
            // gives "50.00".
            labelDownloaded.Text = string.Format("{0} MB's / {1} MB's",
                (e.BytesReceived / 1024d / 1024d).ToString("0.00"),
                (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"));
        }

        /// <summary>
        /// Queries WMI for the Caption of the first Win32_OperatingSystem object and returns ""
        /// when the query yields none. The download steps pick the Windows7 folder when this
        /// caption contains "7" and the Windows8 folder otherwise.
        /// </summary>
        public static string GetOSFriendlyName()
        {
            string result = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            foreach (ManagementObject os in searcher.Get())
            {
                result = os["Caption"].ToString();
                break;
            }
            return result;
        }

        /// <summary>
        /// Returns true when every character is a digit or '.'. For example, "4.5.1" is true and
        /// "4.5 Multi-Targeting Pack" is false. An empty string also returns true.
        /// </summary>
        private bool IsAllDigits(string s)
            {
                foreach (char c in s)
                    if (!Char.IsDigit(c) && c != '.')
                        return false;
                return true;
            }

        /// <summary>
        /// Logs any exception that reaches the AppDomain unhandled, using the full ToString text of
        /// the exception object.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
            objnew.createerrorlogfiles();
            objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", "CurrentDomain_UnhandledException: " + e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Logs unhandled exceptions from the UI thread, using only the exception message.
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
            objnew.createerrorlogfiles();
            objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", "Application_ThreadException: " + e.Exception.Message);
        }
        #endregion
        #region UpdatingSQLSerever
        /// <summary>
        /// Load handler and start of the install chain. It scans the registry, then either starts
        /// the LocalDB download or hands over directly to the .NET step.
        /// </summary>
        [STAThread]
        private void landpagesample_Load(object sender, EventArgs e)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // Teal is also pictureBox1's BackColor, so Teal areas of the picture box become
            // see-through on the borderless form.
            TransparencyKey = Color.FromKnownColor(KnownColor.Teal);
            // Update and Show paint the form before the registry scan and network checks below
            // block the UI thread.
            Update();
            Show();
            // Both handlers are registered before any installer work begins, so failures during
            // the chain are logged.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            
            // Each subkey of this Uninstall key is one installed program, and its DisplayName
            // value is matched against LocalDB and .NET names.
            string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                foreach (string subkey_name in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                    {
                        // Convert.ToString turns a missing DisplayName (null) into "", so the
                        // Contains calls below do not throw.
                        string dispName = Convert.ToString(subkey.GetValue("DisplayName"));

                        // Each entry has its own try, so one entry that throws is logged and the
                        // scan carries on with the next subkey.
                        try
                        {
                            if (dispName.Contains("Express LocalDB"))
                            {
                                LocalDB = "Cancel";
                            }
                            else if (dispName.Contains("Microsoft .NET Framework"))
                            {
                                // "Framework" is nine characters, so +10 also skips the following
                                // space. For example, "Microsoft .NET Framework 4.5.2" becomes
                                // "4.5.2". A name that ends right at "Framework" makes the start
                                // index exceed the length, and the catch below logs the exception.
                                dispName = dispName.Substring(dispName.IndexOf("Framework") + 10);

                                if (IsAllDigits(dispName))
                                {
                                    // Any version text containing "4.5", such as "4.5", "4.5.1" or
                                    // "4.5.2", counts as installed.
                                    if (dispName.Contains("4.5"))
                                    Netframework = "Cancel";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                            objnew.createerrorlogfiles();
                            objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", ex.Source.Length + ex.StackTrace + ex.Message);

                        }
                    }
                }
            }

            // The NDP check also catches versions that have no matching Uninstall display name.
            if (GetVersionFromRegistry() == "Installed")
            {
                Netframework = "Cancel";
            }


            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {

                // If LocalDB is missing, its download starts here; if it was found, control goes
                // straight to the .NET step.
                if (LocalDB == "Proceed")
                {

                    // Without a connection the installer shows a message and exits.
                    if (CheckForInternetConnection())
                    {
                        
                        //DOWNLOADING CODE
                        string OSFriendlyName = GetOSFriendlyName();

                        // For each returned object with an OSArchitecture value, "32-bit" selects
                        // the x86 MSI and any other value selects the 64-bit MSI.
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            if (queryObj["OSArchitecture"] != null)
                            {
                                string operatingsystem = queryObj["OSArchitecture"].ToString();
                                if (operatingsystem == "32-bit")
                                {
                                    // A leftover MSI is deleted so the download writes a fresh
                                    // copy.
                                    if (File.Exists(path + "\\SqlLocaLDB.MSI"))
                                    {
                                        File.Delete(path + "\\SqlLocaLDB.MSI");
                                    }

                                    using (webClient = new WebClient())
                                    {
                                        bool urlexists = false;
                                        lblname.Text = "Downloading LocaLDB_Database_32-bit";
                                        string fileName = "";
                                        // A caption containing "7" selects the Windows7 folder;
                                        // any other caption selects the Windows8 folder and
                                        // changes the label to match.
                                        if (OSFriendlyName.Contains("7"))
                                        {
                                            fileName = "https://downloads.example/setup/Windows7/SqlLocaLDB.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows7/SqlLocaLDB.MSI";
                                            }
                                        }
                                        else
                                        {
                                            lblname.Text = "Downloading Windows 8 LocaLDB_Database_32-bit";
                                            fileName = "https://downloads.example/setup/Windows8/SqlLocaLDB.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows8/SqlLocaLDB.MSI";
                                            }
                                        }
                                        
                                        string path2 = path + "\\SqlLocaLDB.MSI";
                                        
                                        // Completed is what carries the chain on to .NET after
                                        // this download. Without it, the installer would stop once
                                        // the file arrived.
                                        webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                                        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);

                                        Uri address = fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileName) : new Uri("https://" + fileName);
                                        // The stopwatch starts immediately before the download, so
                                        // the speed shown covers only this file.
                                        sw.Start();
                                        try
                                        {
                                            // DownloadFileAsync returns at once. This catch sees
                                            // only errors raised while starting; transfer failures
                                            // arrive later as e.Error in the completion handler.
                                            webClient.DownloadFileAsync(address, path2);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // A leftover 64-bit MSI is deleted before downloading a new
                                    // one.
                                    if (File.Exists(path + "\\SqlLocalDB64bit.MSI"))
                                    {
                                        File.Delete(path + "\\SqlLocalDB64bit.MSI");
                                    }

                                    using (webClient = new WebClient())
                                    {

                                        bool urlexists = false;
                                        lblname.Text = "Downloading LocaLDB_Database_64-bit";
                                        string fileName = "";
                                        if (OSFriendlyName.Contains("7"))
                                        {
                                            fileName = "https://downloads.example/setup/Windows7/SqlLocalDB64bit.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows7/SqlLocalDB64bit.MSI";
                                            }
                                        }
                                        else
                                        {
                                            lblname.Text = "Downloading Windows 8 LocaLDB_Database_64-bit";
                                            fileName = "https://downloads.example/setup/Windows8/SqlLocalDB64bit.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows8/SqlLocalDB64bit.MSI";
                                            }
                                        }

                                        string path2 = path + "\\SqlLocalDB64bit.MSI";
                                        
                                        // The 64-bit download finishes in Completed64, which runs
                                        // SqlLocalDB64bit.MSI.
                                        webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed64);
                                        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);

                                        Uri address = fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileName) : new Uri("https://" + fileName);

                                        sw.Start();
                                        try
                                        {
                                            webClient.DownloadFileAsync(address, path2);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {

                        // With no connection, the installer exits without trying the later steps.
                        MessageBox.Show("No Internet Connection");
                        Application.Exit();
                    }
                }
                else
                {
                    //APPLICATION DEPLOYEMNT
                    dotnetversiondownload();
                }

            }

            catch (Exception ex)
            {
                // Exceptions that escape the LocalDB branch are logged. No further step is called
                // from here.
                Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                objnew.createerrorlogfiles();
                objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", ex.Source.Length + ex.StackTrace + ex.Message);

            }

        }
        #endregion

        #region NetFrameworkInstallation
        /// <summary>
        /// Returns true when a stream to the Google home page can be opened, and false on any
        /// exception. It blocks the calling UI thread until the request succeeds or fails.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                using (var stream = client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Second phase. It sets the progress base to 33, and if .NET is missing, downloads the
        /// combined x86/x64 setup with Completeddotnet as the handler. Otherwise it goes straight
        /// to Projectinstallation.
        /// </summary>
        public void dotnetversiondownload()
        {
            progressComp = 33;
            CurrentprogressComp = 0;
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (Netframework == "Proceed")
            {

                // A stale setup file is removed before a new download.
                if (File.Exists(path + "\\dotnetfx45_full_x86_x64.exe"))
                {
                    File.Delete(path + "\\dotnetfx45_full_x86_x64.exe");
                }

                // With no connection, the installer shows a message and exits instead of
                // continuing to the product step.
                if (CheckForInternetConnection())
                {

                    string OSFriendlyName = GetOSFriendlyName();
                    using (webClient = new WebClient())
                    {
                        bool urlexists = false;
                        lblname.Text = "Downloading .net 4.5";
                        string fileName = "";

                        // A caption containing "7" selects the Windows7 folder; otherwise the
                        // Windows8 folder is used and the label changes.
                        if (OSFriendlyName.Contains("7"))
                        {
                            fileName = "https://downloads.example/setup/Windows7/dotnetfx45_full_x86_x64.exe";
                            urlexists = URLExists(fileName);
                            if (!urlexists)
                            {
                                fileName = "https://downloads.example/setup/Windows7/dotnetfx45_full_x86_x64.exe";
                            }
                        }
                        else
                        {
                            lblname.Text = "Downloading Windows 8 .net 4.5";
                            fileName = "https://downloads.example/setup/Windows8/dotnetfx45_full_x86_x64.exe";
                            urlexists = URLExists(fileName);
                            if (!urlexists)
                            {
                                fileName = "https://downloads.example/setup/Windows8/dotnetfx45_full_x86_x64.exe";
                            }
                        }


                        string path2 = path + "\\dotnetfx45_full_x86_x64.exe";

                        // Completeddotnet runs the downloaded setup and then calls
                        // Projectinstallation.
                        webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completeddotnet);
                        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                        Uri address = fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileName) : new Uri("https://" + fileName);
                        // The stopwatch restarts for this download; the previous handler's Reset
                        // set it back to zero.
                        sw.Start();
                        webClient.DownloadFileAsync(address, path2);
                    }


                }
                else
                {
                    MessageBox.Show("No internet Connection");
                    Application.Exit();
                }
            }
            else
            {
                //APPLICATION DEPLOYEMNT
                Projectinstallation();

            }
        }

        /// <summary>
        /// Completion handler for the .NET download. A cancelled download stops the chain. An error
        /// marks .NET as failed, logs it and continues. A successful download runs the setup, waits
        /// for it, marks a non-zero exit as failed, and then calls Projectinstallation.
        /// </summary>
        void Completeddotnet(object sender, AsyncCompletedEventArgs e)
        {
            sw.Reset();
            if (e.Cancelled)
            {
                MessageBox.Show("Download has been canceled.");

            }
            else
            {
                if (e.Error != null)
                {
                    NetframeworkInstall = "No";

                    Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                    objnew.createerrorlogfiles();
                    objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", e.Error.Message);

                    Projectinstallation();


                }
                else
                {
                    try
                    {

                        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // The setup is started from the assembly folder, where
                        // dotnetversiondownload saved it.
                        var process = Process.Start(path + "\\dotnetfx45_full_x86_x64.exe");

                        //Waits until the install file finishes installing.
                        while (process.HasExited == false)
                        {

                            // DoEvents keeps the form responsive while the loop polls every 250 ms
                            // for the setup to exit.
                            Application.DoEvents();
                            Thread.Sleep(250);
                        }
                        // Recording a non-zero exit here stops Projectinstallation from starting
                        // the .NET download again, even if the registry still shows no 4.5.
                        if (process.ExitCode != 0)
                            NetframeworkInstall = "No";
                        process.Dispose();
                        Projectinstallation();

                    }
                    catch (Exception objex)
                    {
                        // An exception while starting or waiting for the setup counts as a failed
                        // .NET install and is logged before moving on.
                        NetframeworkInstall = "No";
                        Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                        objnew.createerrorlogfiles();
                        objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", objex.Source.Length + objex.StackTrace + objex.Message);

                        Projectinstallation();

                    }
                }
            }
        }

        #endregion

        #region Product Installation

        /// <summary>
        /// Final routing step. It resets the scan flags to "Proceed", rescans the registry so
        /// decisions reflect what the installers just did, and then handles LocalDB first, then
        /// .NET, then the product.
        /// </summary>
        public void Projectinstallation()
        {

          
            // The progress base is 67, so the product download fills the last third of the bar.
            progressComp = 67;
            CurrentprogressComp = 0;

            // Resetting to "Proceed" means a component counts as missing unless this scan finds it
            // again.
            LocalDB = "Proceed";
            Netframework = "Proceed";

            string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                foreach (string subkey_name in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                    {
                        string dispName = Convert.ToString(subkey.GetValue("DisplayName"));

                        try
                        {
                            // This uses the same LocalDB and .NET display-name rules as the load
                            // handler's scan.
                            if (dispName.Contains("Express LocalDB"))
                            {
                                LocalDB = "Cancel";
                            }
                            else if (dispName.Contains("Microsoft .NET Framework"))
                            {
                                // Nine characters for "Framework" plus one for the space:
                                // "Microsoft .NET Framework 4.5.1" becomes "4.5.1".
                                dispName = dispName.Substring(dispName.IndexOf("Framework") + 10);

                                if (IsAllDigits(dispName))
                                {
                                    if (dispName.Contains("4.5"))
                                    Netframework = "Cancel";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                            objnew.createerrorlogfiles();
                            objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", ex.Source.Length + ex.StackTrace + ex.Message);

                        }
                    }
                }
            }

            if (GetVersionFromRegistry() == "Installed")
            {
                Netframework = "Cancel";
            }

            // For example, if the LocalDB install failed (LocalDBInstall is "No") and .NET is now
            // registered, control falls through to the product download. If LocalDB is still
            // unregistered with no recorded failure, LocalDBInstallation runs again.
            if (LocalDB == "Proceed" && LocalDBInstall == "Yes")
            {
                LocalDBInstallation();
            }
            else if (Netframework == "Proceed" && NetframeworkInstall == "Yes")
            {
                //APPLICATION DEPLOYEMNT
                dotnetversiondownload();
            }
            else
            {

                // The product executable is saved to the assembly folder as PelreRen.exe, and any
                // existing copy is deleted first.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (File.Exists(path + "\\PelreRen.exe"))
                {
                    File.Delete(path + "\\PelreRen.exe");
                }
                if (CheckForInternetConnection())
                {
                    using (webClient = new WebClient())
                    {

                        bool urlexists = false;
                        lblname.Text = "Downloading Product Components";
                        // The setup root is probed first, then the Windows7 folder. If neither
                        // answers, the Windows8 folder is used without a probe.
                        string fileName = "https://downloads.example/setup/PelreRen.exe";
                            
                             urlexists = URLExists(fileName);
                        if (!urlexists)
                        {
                            fileName = "https://downloads.example/setup/Windows7/PelreRen.exe";
                             urlexists = URLExists(fileName);
                            if (!urlexists)
                            {
                                fileName = "https://downloads.example/setup/Windows8/PelreRen.exe";
                            }
                        }

                        string path2 = path + "\\PelreRen.exe";

                        // Completedproject runs the product and ends the installer.
                        webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completedproject);
                        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);


                        Uri address = fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileName) : new Uri("https://" + fileName);
                        // The stopwatch restarts so the speed reflects only the product download.
                        sw.Start();
                        try
                        {
                            // Only errors raised while starting the download are caught here;
                            // failures during the transfer arrive as e.Error in Completedproject.
                            webClient.DownloadFileAsync(address, path2);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("No internet Connection");
                    Application.Exit();
                }

            }

        }

        /// <summary>
        /// Last step. On success it runs PelreRen.exe, waits for it without reading its exit code,
        /// and exits the application. A download error sets ProductInstall to "No" and logs it.
        /// Cancelling shows a message. In both of those cases the form stays open.
        /// </summary>
        void Completedproject(object sender, AsyncCompletedEventArgs e)
        {
            sw.Reset();
            if (e.Cancelled)
            {
                MessageBox.Show("Download has been canceled.");
            }
            else
            {
                if (e.Error != null)
                {
                    ProductInstall = "No";
                    Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                    objnew.createerrorlogfiles();
                    objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", e.Error.Message);
                }
                else
                {
                    try
                    {

                        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                        var process = Process.Start(path + "\\PelreRen.exe");

                        //Waits until the install file finishes installing.
                        while (process.HasExited == false)
                        {
                            // DoEvents keeps the splash form repainting while the product process
                            // runs, checking every 250 ms.
                            Application.DoEvents();
                            Thread.Sleep(250);

                        }
                        process.Dispose();
                        // The installer closes only after the product process has ended.
                        Application.Exit();
                       
                    }
                    catch (Exception objex)
                    {
                        // A failure to start or wait for the product is logged. No further step
                        // follows, so the form stays open.
                        Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                        objnew.createerrorlogfiles();
                        objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", objex.Source.Length + objex.StackTrace + objex.Message);
                    }

                }

            }

        }

        #endregion

        #region LocalDBInstallAfterNet

        /// <summary>
        /// Repeats the LocalDB download from the load handler when Projectinstallation's rescan
        /// still finds LocalDB missing with no failure recorded. It uses the same
        /// Completed/Completed64 handlers, so control returns through the .NET step to
        /// Projectinstallation.
        /// </summary>
        public void LocalDBInstallation()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                // If LocalDB is not marked "Proceed", this goes straight to the .NET step instead
                // of downloading.
                if (LocalDB == "Proceed")
                {

                    //DOWNLOADING CODE
                    if (CheckForInternetConnection())
                    {
                        string OSFriendlyName = GetOSFriendlyName();

                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
                        // For each returned object with an OSArchitecture value, "32-bit" chooses
                        // the x86 MSI and any other value the 64-bit MSI.
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            if (queryObj["OSArchitecture"] != null)
                            {
                                string operatingsystem = queryObj["OSArchitecture"].ToString();
                                if (operatingsystem == "32-bit")
                                {

                                    // A previous 32-bit MSI is deleted so the new download
                                    // replaces it.
                                    if (File.Exists(path + "\\SqlLocaLDB.MSI"))
                                    {
                                        File.Delete(path + "\\SqlLocaLDB.MSI");
                                    }

                                    using (webClient = new WebClient())
                                    {
                                        bool urlexists = false;
                                        lblname.Text = "Downloading LocalDB_32-bit";
                                        string fileName = "";
                                        // A caption containing "7" picks the Windows7 folder;
                                        // otherwise the Windows8 folder is used.
                                        if (OSFriendlyName.Contains("7"))
                                        {
                                            fileName = "https://downloads.example/setup/Windows7/SqlLocaLDB.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows7/SqlLocaLDB.MSI";
                                            }
                                        }
                                        else
                                        {
                                            lblname.Text = "Downloading Windows 8 LocalDB_32-bit";
                                            fileName = "https://downloads.example/setup/Windows8/SqlLocaLDB.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows8/SqlLocaLDB.MSI";
                                            }
                                        }


                                        string path2 = path + "\\SqlLocaLDB.MSI";
                                        
                                        // Completed continues the chain to dotnetversiondownload
                                        // once the MSI has run.
                                        webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                                        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);



                                        Uri address = fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileName) : new Uri("https://" + fileName);
                                        sw.Start();
                                        try
                                        {
                                            webClient.DownloadFileAsync(address, path2);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // A previous 64-bit MSI is deleted before the new download.
                                    if (File.Exists(path + "\\SqlLocalDB64bit.MSI"))
                                    {
                                        File.Delete(path + "\\SqlLocalDB64bit.MSI");
                                    }


                                    using (webClient = new WebClient())
                                    {

                                        bool urlexists = false;
                                        lblname.Text = "Downloading LocalDB_64-bit";
                                        string fileName = "";
                                        if (OSFriendlyName.Contains("7"))
                                        {
                                            fileName = "https://downloads.example/setup/Windows7/SqlLocalDB64bit.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows7/SqlLocalDB64bit.MSI";
                                            }
                                        }
                                        else
                                        {
                                            lblname.Text = "Downloading Windows 8 LocalDB_64-bit";
                                            fileName = "https://downloads.example/setup/Windows8/SqlLocalDB64bit.MSI";
                                            urlexists = URLExists(fileName);
                                            if (!urlexists)
                                            {
                                                fileName = "https://downloads.example/setup/Windows8/SqlLocalDB64bit.MSI";
                                            }
                                        }
                                        string path2 = path + "\\SqlLocalDB64bit.MSI";
                                        // Completed64 runs the 64-bit MSI and then continues to
                                        // the .NET step.
                                        webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed64);
                                        webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);



                                        Uri address = fileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileName) : new Uri("https://" + fileName);

                                        sw.Start();
                                        try
                                        {
                                            webClient.DownloadFileAsync(address, path2);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a connection, the installer exits here.
                        MessageBox.Show("No Internet Connection");
                        Application.Exit();
                    }
                }
                else
                {
                    //APPLICATION DEPLOYEMNT
                    dotnetversiondownload();
                }
            }
            catch (Exception ex)
            {
                

                // Exceptions from this step are logged. The chain does not continue from here.
                Sampleinstallproject.CreateErrorLogFile objnew = new Sampleinstallproject.CreateErrorLogFile();
                objnew.createerrorlogfiles();
                objnew.Errorlog(Path.GetDirectoryName(Application.StartupPath) + "\\Logs", ex.Source.Length + ex.StackTrace + ex.Message);

            }

        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's component container when disposing is true, then lets the base
        /// Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the splash layout. pictureBox1's Teal background pairs with the TransparencyKey
        /// set on load. Controls added before pictureBox1 sit above it in z-order, so the labels
        /// and bar appear on top of the image. The Load wiring at the end is what starts the
        /// install chain.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PelreRenInstall));
            this.pictureBox1 = new PictureBox();
            this.lblname = new Label();
            this.labelDownloaded = new Label();
            this.labelPerc = new Label();
            this.labelSpeed = new Label();
            this.progressBar1 = new ProgressBar();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Teal;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(-474, -163);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(1522, 1098);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lblname
            // 
            this.lblname.AutoSize = true;
            this.lblname.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblname.ForeColor = Color.White;
            this.lblname.Location = new Point(179, 241);
            this.lblname.Name = "lblname";
            this.lblname.Size = new Size(219, 18);
            this.lblname.TabIndex = 9;
            this.lblname.Text = "Please Wait While Processing...";
            // 
            // labelDownloaded
            // 
            this.labelDownloaded.AutoSize = true;
            this.labelDownloaded.ForeColor = Color.White;
            this.labelDownloaded.Location = new Point(224, 283);
            this.labelDownloaded.Name = "labelDownloaded";
            this.labelDownloaded.Size = new Size(13, 13);
            this.labelDownloaded.TabIndex = 8;
            this.labelDownloaded.Text = "0";
            // 
            // labelPerc
            // 
            this.labelPerc.AutoSize = true;
            this.labelPerc.BackColor = Color.FromArgb(1, 127, 116);
            this.labelPerc.ForeColor = Color.White;
            this.labelPerc.Location = new Point(425, 387);
            this.labelPerc.Name = "labelPerc";
            this.labelPerc.Size = new Size(24, 13);
            this.labelPerc.TabIndex = 7;
            this.labelPerc.Text = "0/0";
            // 
            // labelSpeed
            // 
            this.labelSpeed.AutoSize = true;
            this.labelSpeed.BackColor = Color.FromArgb(1, 127, 116);
            this.labelSpeed.ForeColor = Color.White;
            this.labelSpeed.Location = new Point(126, 387);
            this.labelSpeed.Name = "labelSpeed";
            this.labelSpeed.Size = new Size(21, 13);
            this.labelSpeed.TabIndex = 6;
            this.labelSpeed.Text = "0%";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(129, 323);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(320, 31);
            this.progressBar1.TabIndex = 5;
            // 
            // PelreRenInstall
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(31, 159, 148);
            this.BackgroundImageLayout = ImageLayout.Zoom;
            this.ClientSize = new Size(584, 512);
            this.Controls.Add(this.lblname);
            this.Controls.Add(this.labelDownloaded);
            this.Controls.Add(this.labelPerc);
            this.Controls.Add(this.labelSpeed);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.pictureBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PelreRenInstall";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PelreRen Installer";
            this.Load += new EventHandler(this.landpagesample_Load);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
