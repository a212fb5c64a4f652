/*
 * Writes timestamped messages to Errorlog.txt in a Logs folder under the parent of the startup
 * directory, after createerrorlogfiles has made that folder and an empty file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Sampleinstallproject
{
    public class CreateErrorLogFile
    {
        const string LogFileName = "Errorlog.txt";

        public void createerrorlogfiles()
        {
            // GetDirectoryName takes the startup path's parent, so a program in C:\App\bin logs to
            // C:\App\Logs.
            string folder = Path.GetDirectoryName(Application.StartupPath) + "\\Logs";
            Directory.CreateDirectory(folder);
            File.AppendAllText(folder + "\\" + LogFileName, string.Empty);
        }

        public void Errorlog(string folder, string message)
        {
            // Creates no folder, so the folder passed in must already exist.
            File.AppendAllText(folder + "\\" + LogFileName, DateTime.Now + " " + message + Environment.NewLine);
        }
    }
}
