/*
 * Tests launch the installer under mono as a separate process and check what it leaves behind:
 * Uninstall registry entries, packages downloaded beside the program, and the error log. Each test
 * instance snapshots the Uninstall and NDP subkeys and the log text when it is built, and Dispose
 * restores them and deletes downloads, so one test's installs do not leak into the next. Start
 * steers each run through http_proxy and PELREREN_SETUP, and DisplayNames and Downloaded read the
 * results.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace PelreRenInstall.Tests
{
    // Runs inside stubs/run (see README): the registry, the download server and the setups are its stand-ins.
    public class InstallTests : IDisposable
    {
        /// <summary>
        /// Each setup records an entry here with its DisplayName, which DisplayNames reads back.
        /// </summary>
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// The Install and Version values of v4\Full under this key decide whether .NET 4.5 counts
        /// as installed.
        /// </summary>
        const string Ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";
        const string LocalDBName = "Microsoft SQL Server 2012 Express LocalDB";
        static readonly string Program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelreRenInstall.exe");
        static readonly string Folder = Path.GetDirectoryName(Program);
        /// <summary>
        /// Mirrors createerrorlogfiles: the parent of the program's folder, plus Logs.
        /// </summary>
        static readonly string Logs = Path.Combine(Path.GetDirectoryName(Folder), "Logs");
        static readonly string Log = Path.Combine(Logs, "Errorlog.txt");
        /// <summary>
        /// Downloaded matches files by exact name, so the expected LocalDB package name follows the
        /// OS bitness.
        /// </summary>
        static readonly string LocalDBFile = Environment.Is64BitOperatingSystem ? "SqlLocalDB64bit.MSI" : "SqlLocaLDB.MSI";
        /// <summary>
        /// Order is LocalDB, .NET, product; the first test checks write times in this order.
        /// </summary>
        static readonly string[] Downloads = { LocalDBFile, "dotnetfx45_full_x86_x64.exe", "PelreRen.exe" };

        /// <summary>
        /// xUnit builds a new instance for each test, so these initializers capture the state just
        /// before that test.
        /// </summary>
        readonly string[] uninstallBefore = SubKeys(Uninstall);
        readonly string[] ndpBefore = SubKeys(Ndp);
        /// <summary>
        /// Null means no log existed, so Dispose deletes the whole Logs folder instead of restoring
        /// text.
        /// </summary>
        readonly string logBefore = File.Exists(Log) ? File.ReadAllText(Log) : null;

        public void Dispose()
        {
            // Only subkeys added during the test are removed; entries present beforehand stay.
            DeleteNewSubKeys(Uninstall, uninstallBefore);
            DeleteNewSubKeys(Ndp, ndpBefore);
            foreach (string name in Downloads)
            {
                // File.Delete does nothing for a missing file, so packages that were never
                // downloaded need no check.
                File.Delete(Path.Combine(Folder, name));
            }
            if (logBefore != null)
            {
                File.WriteAllText(Log, logBefore);
            }
            else if (Directory.Exists(Logs))
            {
                Directory.Delete(Logs, true);
            }
        }

        [Fact]
        public void WithNeitherPrerequisiteLocalDBThenNetThenProductAreDownloadedAndRun()
        {
            using (Process installer = Start())
            {
                // Two minutes; the wait must succeed before ExitCode is read, since ExitCode
                // throws while the process runs.
                Assert.True(installer.WaitForExit(120000));
                Assert.Equal(0, installer.ExitCode);
            }
            // DisplayNames sorts ordinally, so this is alphabetical order ('.' sorts before 'S'),
            // not install order.
            Assert.Equal(new[] { "Microsoft .NET Framework 4.5", LocalDBName, "PelreRen" }, DisplayNames());
            Assert.Equal(Downloads, Downloaded());
            // Install order is checked through the packages' last write times instead: LocalDB ≤
            // .NET ≤ product.
            DateTime[] written = Downloads.Select(name => File.GetLastWriteTimeUtc(Path.Combine(Folder, name))).ToArray();
            Assert.True(written[0] <= written[1] && written[1] <= written[2]);
        }

        [Fact]
        public void WithBothPrerequisitesOnlyTheProductIsDownloadedAndRun()
        {
            // With both prerequisites present, only the product's package may be downloaded.
            SeedLocalDBAndNet45();
            using (Process installer = Start())
            {
                Assert.True(installer.WaitForExit(120000));
                Assert.Equal(0, installer.ExitCode);
            }
            Assert.Contains("PelreRen", DisplayNames());
            Assert.Equal(new[] { "PelreRen.exe" }, Downloaded());
        }

        [Fact]
        public void WithoutInternetTheMessageIsShownNothingIsDownloadedAndTheInstallerExits()
        {
            // Port 0 lets the OS pick a free port; stopping the listener leaves nothing there, so
            // proxied requests are refused as if offline.
            var nobody = new TcpListener(IPAddress.Loopback, 0);
            nobody.Start();
            int port = ((IPEndPoint)nobody.LocalEndpoint).Port;
            nobody.Stop();
            using (Process installer = Start("http://127.0.0.1:" + port))
            {
                // --sync waits until a visible window whose name is exactly OK exists; exit code 0
                // means it was found, and the installer must still be running while it waits for
                // the user.
                Assert.Equal(0, Xdotool("search --sync --onlyvisible --name ^OK$"));
                Assert.False(installer.HasExited);
                // Return dismisses the message, after which the installer has 30 seconds to exit.
                Xdotool("key Return");
                Assert.True(installer.WaitForExit(30000));
            }
            // DisplayNames lists every Uninstall entry, so this expects the key to have no entries
            // at all.
            Assert.Empty(Downloaded());
            Assert.Empty(DisplayNames());
        }

        [Fact]
        public void AFailedDownloadIsWrittenToTheLogsFolder()
        {
            // PELREREN_SERVED is the folder the download server serves; renaming the product's
            // package makes its request answer 404.
            string served = Path.Combine(Environment.GetEnvironmentVariable("PELREREN_SERVED"), "setup", "PelreRen.exe");
            File.Move(served, served + ".hidden");
            try
            {
                SeedLocalDBAndNet45();
                using (Process installer = Start())
                {
                    // Polls up to 600 × 100 ms = 60 s for a 404 in the log, then kills the
                    // installer whether or not it got there.
                    for (int tries = 0; tries < 600 && !(File.Exists(Log) && File.ReadAllText(Log).Contains("404")); tries++)
                    {
                        Thread.Sleep(100);
                    }
                    installer.Kill();
                    Assert.Contains("(404) Not Found", File.ReadAllText(Log));
                }
            }
            finally
            {
                // Restores the package even if an assertion failed, so later tests can download
                // it.
                File.Move(served + ".hidden", served);
            }
        }

        // A prerequisite whose download fails, whose setup the user cancels or whose setup cannot start is tried once:
        // the installer goes on to the product's setup and exits.
        [Theory]
        [InlineData(null, "Cancel", new string[0])]
        [InlineData("missing", null, new[] { "PelreRen" })]
        [InlineData("not a program", null, new[] { "PelreRen" })]
        public void APrerequisiteThatFailsIsTriedOnce(string prerequisitePackages, string setupAnswer, string[] installed)
        {
            string setup = Path.Combine(Environment.GetEnvironmentVariable("PELREREN_SERVED"), "setup");
            // Two folders × two prerequisite packages = four paths, one per Windows folder and
            // package.
            string[] packages = new[] { "Windows7", "Windows8" }
                .SelectMany(folder => new[] { LocalDBFile, Downloads[1] }.Select(name => Path.Combine(setup, folder, name))).ToArray();
            foreach (string package in packages)
            {
                // A null row leaves the packages intact, "missing" deletes them so downloads fail,
                // and any other text overwrites them with a file that is not a program.
                if (prerequisitePackages == "missing")
                    File.Delete(package);
                else if (prerequisitePackages != null)
                    File.WriteAllText(package, prerequisitePackages);
            }
            try
            {
                // With "Cancel", every setup cancels, the product's included, so that row expects
                // no entries.
                using (Process installer = Start(null, setupAnswer))
                {
                    bool exited = installer.WaitForExit(60000);
                    // Killing an overrunning installer keeps it from outliving the test before the
                    // assertion fails.
                    if (!exited)
                        installer.Kill();
                    Assert.True(exited);
                    Assert.Equal(0, installer.ExitCode);
                }
                Assert.Equal(installed, DisplayNames());
            }
            finally
            {
                foreach (string package in packages)
                {
                    // Every package is served as the same stand-in setup.
                    File.Copy(Path.Combine(setup, "PelreRen.exe"), package, true);
                }
            }
        }

        [Fact]
        public void NetFramework45IsInstalledOnlyForAFullKeyWithVersion45OrLaterAndInstall1()
        {
            // The form is only constructed, never shown, so Load does not run and only
            // GetVersionFromRegistry is exercised.
            using (var form = new Melverex.PelreRenInstall())
            using (RegistryKey full = Registry.LocalMachine.CreateSubKey(Ndp + @"\v4\Full"))
            {
                full.SetValue("Install", 1);
                full.SetValue("Version", "4.5.51209");
                Assert.Equal("Installed", form.GetVersionFromRegistry());
                full.SetValue("Version", "4.8.04084");
                Assert.Equal("Installed", form.GetVersionFromRegistry());
                full.SetValue("Version", "4.0.30319");
                // 4.5.51209 and 4.8.04084 count as installed; 4.0.30319 gives an empty string.
                Assert.Equal("", form.GetVersionFromRegistry());
            }
        }

        /// <summary>
        /// Makes both prerequisites look present: a LocalDB Uninstall entry and a Full key with
        /// Install 1 and version 4.5.
        /// </summary>
        static void SeedLocalDBAndNet45()
        {
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(Uninstall + @"\" + LocalDBName))
            using (RegistryKey full = Registry.LocalMachine.CreateSubKey(Ndp + @"\v4\Full"))
            {
                entry.SetValue("DisplayName", LocalDBName);
                full.SetValue("Install", 1);
                full.SetValue("Version", "4.5.51209");
            }
        }

        static Process Start(string proxy = null, string setupAnswer = null)
        {
            // The path is quoted in case it holds spaces; UseShellExecute must be false for
            // EnvironmentVariables to apply.
            var start = new ProcessStartInfo("mono", "\"" + Program + "\"") { UseShellExecute = false };
            if (proxy != null)
            {
                // Sends the installer's HTTP requests through this address.
                start.EnvironmentVariables["http_proxy"] = proxy;
            }
            if (setupAnswer != null)
            {
                // Every setup the installer runs reads this answer.
                start.EnvironmentVariables["PELREREN_SETUP"] = setupAnswer;
            }
            return Process.Start(start);
        }

        static string[] Downloaded()
        {
            return Downloads.Where(name => File.Exists(Path.Combine(Folder, name))).ToArray();
        }

        /// <summary>
        /// Returns xdotool's exit code, or -1 after killing it when it runs past 60 seconds.
        /// </summary>
        static int Xdotool(string arguments)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                if (!xdotool.WaitForExit(60000))
                {
                    xdotool.Kill();
                    return -1;
                }
                return xdotool.ExitCode;
            }
        }

        static string[] SubKeys(string name)
        {
            // Only immediate subkey names are taken, as the snapshot that DeleteNewSubKeys
            // compares against.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(name))
            {
                return key.GetSubKeyNames();
            }
        }

        static string[] DisplayNames()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Uninstall))
            {
                // Ordinal sorting keeps the expected arrays independent of culture.
                return key.GetSubKeyNames()
                    .Select(name => { using (RegistryKey entry = key.OpenSubKey(name)) return (string)entry.GetValue("DisplayName"); })
                    .OrderBy(name => name, StringComparer.Ordinal).ToArray();
            }
        }

        static void DeleteNewSubKeys(string name, string[] before)
        {
            // Opened writable, which deleting subkeys requires.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(name, true))
            {
                foreach (string subKey in key.GetSubKeyNames().Except(before))
                {
                    // Removes the new subkey together with everything beneath it.
                    key.DeleteSubKeyTree(subKey);
                }
            }
        }
    }
}
