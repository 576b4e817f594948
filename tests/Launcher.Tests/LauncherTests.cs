/*
 * Tests the launch program end to end. Each test writes shell scripts into its own temporary
 * folder and starts the launcher with separate arguments. It then reads the launcher's standard
 * error until the launcher exits and polls for the marker file that the target script leaves. The
 * cases cover a start delay, waiting for a named process with and without reaching the timeout,
 * and rejected arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Runs the built launch program as a process, with the arguments a user (or the planner's
    /// upgrade) gives it. The file it starts is a small shell script that leaves a marker file.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder, and
        /// Dispose deletes it with all its scripts and markers.
        /// </summary>
        readonly String folder = Directory.CreateTempSubdirectory("launch").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        String WriteScript(String name, String body)
        {
            String path = Path.Combine(folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // The script must be executable so the launcher can start it directly, and
            // SetUnixFileMode is supported only on Unix-like systems.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        static Process Start(String fileName, params String[] args)
        {
            // ArgumentList passes each argument unquoted and unsplit. Standard error is redirected
            // so that RunLauncher can return it.
            var info = new ProcessStartInfo(fileName) { UseShellExecute = false, RedirectStandardError = true };
            foreach (String arg in args)
                info.ArgumentList.Add(arg);
            return Process.Start(info);
        }

        static String RunLauncher(params String[] args)
        {
            String launch = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "launch.exe" : "launch");
            using (Process process = Start(launch, args))
            {
                // Reading standard error to the end before waiting keeps the launcher from
                // blocking on a full pipe. A launcher still running after 30 seconds fails the
                // test.
                String errors = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                return errors;
            }
        }

        static bool Appears(String path)
        {
            // The target can start after the launcher exits, so the marker is polled for about 5
            // seconds (50 × 100 ms). A false result therefore takes that long.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
                Thread.Sleep(100);
            return File.Exists(path);
        }

        String MarkerScript(out String marker)
        {
            marker = Path.Combine(folder, "started");
            return WriteScript("target.sh", "touch '" + marker + "'");
        }

        [Fact]
        public void StartsTheFileAfterTheDelay()
        {
            String script = MarkerScript(out String marker);

            var watch = Stopwatch.StartNew();
            RunLauncher("-path:" + script, "-delay:1000");

            Assert.True(watch.ElapsedMilliseconds >= 1000);
            Assert.True(Appears(marker));
        }

        [Fact]
        public void AwaitsTheNamedProcessThenStartsTheFile_OrGivesUpAfterTheTimeout()
        {
            String script = MarkerScript(out String marker);
            // Adding the process id makes the awaited script's name unlikely to match any other
            // process.
            String name = "xpw" + Environment.ProcessId;

            using (Process awaited = Start(WriteScript(name, "sleep 2")))
            {
                Thread.Sleep(300);
                RunLauncher("-path:" + script, "-await:" + name, "-awaittimeout:20000");
                // The launcher returned only after the 2-second script ended, well within the
                // 20-second timeout.
                Assert.True(awaited.HasExited);
                Assert.True(Appears(marker));
            }

            File.Delete(marker);
            using (Process awaited = Start(WriteScript(name, "sleep 10")))
            {
                Thread.Sleep(300);
                var watch = Stopwatch.StartNew();
                RunLauncher("-path:" + script, "-await:" + name, "-awaittimeout:500");
                // With a 500 ms timeout and a 10-second script, the launcher gives up early and
                // starts nothing.
                Assert.True(watch.ElapsedMilliseconds < 5000);
                Assert.False(Appears(marker));
                awaited.Kill(true);
            }
        }

        [Fact]
        public void BadArgumentStartsNothing()
        {
            String script = MarkerScript(out String marker);

            Assert.Contains("Invalid command line parameter (delay)", RunLauncher("-path:" + script, "-delay:x"));
            Assert.Contains("Invalid command line parameter", RunLauncher("-path:" + script, "-foo"));

            Assert.False(Appears(marker));
            // A path to a file that does not exist still produces some error output.
            Assert.NotEqual("", RunLauncher("-path:" + Path.Combine(folder, "missing")));
        }
    }
}
