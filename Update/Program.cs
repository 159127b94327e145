/*
 * Waits for the main application to exit, then unpacks the update archive named by the first
 * argument into the updater's own folder, deletes the archive and restarts the application. The
 * static constructor opens the log before Main runs, and each result is written to it with a
 * timestamp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;

namespace Update
{
    class Program
    {
        private static StreamWriter _logFile;

        static void Main(String[] args)
        {
            // AutoFlush pushes each log line to disk at once, because the writer is never closed
            // or disposed.
            _logFile.AutoFlush = true;

            // Checks once a second until no process with this name is running, so that its files
            // can be overwritten.
            while (Process.GetProcessesByName("IxviRia").Length != 0)
                Thread.Sleep(1000);

            if (args.Length != 0)
            {
                try
                {
                    string zipName = args[0];
                    string destinationPath = Path.GetDirectoryName(Application.ExecutablePath);

                    using (ZipFile zip = ZipFile.Read(zipName))
                    {
                        zip.ExtractAll(destinationPath, ExtractExistingFileAction.OverwriteSilently);
                    }

                    File.Delete(zipName);
                    Process process = new Process {StartInfo = {FileName = "IxviRia.exe"}};
                    process.Start();

                    _logFile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + "Update success");
                }
                catch (Exception e)
                {
                    _logFile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + e.Message);
                    _logFile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + e.StackTrace);
                    // The archive is deleted on failure as well.
                    File.Delete(args[0]);
                }
            }
        }

        static Program()
        { 
            // This StreamWriter constructor replaces any existing log file rather than adding to
            // it, so the log holds only the latest run.
            _logFile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "SelroTec" + Path.DirectorySeparatorChar + "update.log");
        }
    }
}
