// Stand-in for the setup programs that PelreRenInstall downloads (SQL Server Express LocalDB, .NET Framework 4.5,
// PelreRen). Served under each of their names; run, it records the Uninstall entry that the real setup leaves,
// picked by its own file name. The user's answer is PELREREN_SETUP: "Cancel" leaves the machine as it was and exits
// with 1602, as a cancelled Windows setup does (Linux keeps its low byte, 66).
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

class Setup
{
    static int Main()
    {
        if (Environment.GetEnvironmentVariable("PELREREN_SETUP") == "Cancel")
        {
            return 1602;
        }
        string file = Path.GetFileName(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
        string displayName = file.StartsWith("sqllocaldb") ? "Microsoft SQL Server 2012 Express LocalDB"
            : file.StartsWith("dotnetfx45") ? "Microsoft .NET Framework 4.5"
            : "PelreRen";
        using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + displayName))
        {
            // Only DisplayName is written; real setups' Uninstall entries hold more values.
            entry.SetValue("DisplayName", displayName);
        }
        return 0;
    }
}
