/*
 * Runs the built BMCLogCollector.exe as a child process and checks what it prints and what it
 * appends to its log. Run writes the management group file, points the stub SCOM SDK, the mono
 * registry and the BMC SEL folder at the test's temp folder through environment variables, then
 * returns the combined console output. One test checks which addresses reach the log and that a
 * second run appends. The other checks the message for each job that cannot start and that no log
 * appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Connections.Tests
{
    // Each test runs the built BMCLogCollector.exe under mono, as a user would, in a temp folder
    // of its own with its own registry, management group file and BMC SELs.
    public class BMCLogCollectorTests
    {
        private const string ServerBMC = "class|Torritix.Connections.ServerBMC|BMCIPAddress\n";
        /// <summary>
        /// AppContext.BaseDirectory is the test build's output folder; going up four levels reaches
        /// the folder holding src and stubs.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private readonly string m_dir = Directory.CreateTempSubdirectory().FullName;

        private string Log
        {
            // On Unix the backslash path is not rooted, so Path.Combine keeps it as one file name
            // inside m_dir, the program's working directory.
            get { return Path.Combine(m_dir, @"c:\TorritixReports\dellbmc.log"); }
        }

        // Starts the program through the README's start command, or without the registry entry
        // when the utility is not installed. A null management group leaves its file missing.
        private string Run(string managementGroup, bool installed = true)
        {
            if (managementGroup != null)
            {
                File.WriteAllText(Path.Combine(m_dir, "managementgroup.txt"), managementGroup);
            }
            ProcessStartInfo start = installed
                ? new ProcessStartInfo("sh", Path.Combine(Root, "stubs/start.sh"))
                : new ProcessStartInfo("mono", Path.Combine(Root, "src/bin/Debug/net48/BMCLogCollector.exe"));
            start.WorkingDirectory = m_dir;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // The "empty" folder is never created, so the uninstalled run sees no registry entry.
            start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(m_dir, installed ? "registry" : "empty");
            start.Environment["MANAGEMENT_GROUP_FILE"] = Path.Combine(m_dir, "managementgroup.txt");
            start.Environment["BMC_SEL_DIR"] = m_dir;
            using (Process process = Process.Start(start))
            {
                // Standard output comes first and standard error second, so an expected message
                // matches whichever stream carries it.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void AppendsTheSelOfEachGoodAddressToTheLog()
        {
            // Each SEL file is named by the BMC address that the stub reads it for.
            File.WriteAllText(Path.Combine(m_dir, "127.0.0.1"), "1|12/14/2026|03:00:00|Temperature|Upper Critical|Asserted\n2|12/14/2026|03:05:12|Fan\n");
            File.WriteAllText(Path.Combine(m_dir, "127.0.0.2"), "1|12/13/2026|22:41:09|Power Supply|AC lost|Asserted\n");
            string managementGroup = ServerBMC + "object|Torritix.Connections.ServerBMC|127.0.0.1\nobject|Torritix.Connections.ServerBMC|\n"
                + "object|Torritix.Connections.ServerBMC|127.0.0.1 x\nobject|Torritix.Connections.ServerBMC|127.0.0.2\n";
            string lines = "127.0.0.1 --- Temperature:Upper Critical\n127.0.0.2 --- Power Supply:AC lost\n";

            Assert.Equal("", Run(managementGroup));
            Assert.Equal(lines, File.ReadAllText(Log));
            // A second run must append the same lines again rather than overwrite the log.
            Run(managementGroup);
            Assert.Equal(lines + lines, File.ReadAllText(Log));
        }

        [Fact]
        public void WritesNoLogWhenAJobCannotStart()
        {
            Assert.Equal("Exception wrt Management server localhost cannot be reached\n", Run(null));
            Assert.Equal("Failed to find monitoring class Torritix.Connections.ServerBMC\n", Run("class|Other|BMCIPAddress\n"));
            Assert.Equal("BMC Management Utility is not installed\n", Run(ServerBMC, installed: false));
            // Checked after all three failed runs, so none of them may create the log.
            Assert.False(File.Exists(Log));
        }
    }
}
