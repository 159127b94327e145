/*
 * Runs the Update program under mono as a separate process against a prepared zip, then checks its
 * effects on disk. XDG_CONFIG_HOME points at a temporary config folder so the log lands where the
 * test can read it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using Xunit;

namespace IxviRia.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void UpdateExtractsZipOverItsFolderDeletesItAndLogs()
        {
            string root = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
            string appFolder = Path.Combine(root, "app");
            string config = Path.Combine(root, "config");
            Directory.CreateDirectory(appFolder);
            Directory.CreateDirectory(Path.Combine(config, "SelroTec"));
            string output = AppDomain.CurrentDomain.BaseDirectory;
            // The updater, its config file and the zip library are copied from the test output
            // folder, so the process runs from the folder it updates.
            foreach (string name in new[] { "Update.exe", "Update.exe.config", "DotNetZip.dll" })
                File.Copy(Path.Combine(output, name), Path.Combine(appFolder, name));

            string zipPath = Path.Combine(root, "update.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("readme.txt", "new version");
                // The nested entry checks that subfolders are created during extraction.
                zip.AddEntry("lib/data.txt", "data");
                zip.Save(zipPath);
            }

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(appFolder, "Update.exe") + "\" \"" + zipPath + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = appFolder
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            using (Process process = Process.Start(start))
            {
                // Waits up to 60000 ms, that is 60 seconds, and fails if the process is still
                // running.
                Assert.True(process.WaitForExit(60000));
            }

            Assert.Equal("new version", File.ReadAllText(Path.Combine(appFolder, "readme.txt")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(appFolder, "lib", "data.txt")));
            Assert.False(File.Exists(zipPath));
            // The log is expected in the SelroTec folder under the config folder set through
            // XDG_CONFIG_HOME.
            Assert.NotEmpty(File.ReadAllText(Path.Combine(config, "SelroTec", "update.log")));
            Directory.Delete(root, true);
        }
    }
}
