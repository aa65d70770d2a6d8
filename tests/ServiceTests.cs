/*
 * Runs the built program as a Mono service in its own folder. It checks that the service survives
 * starting without settings, syncs once the settings appear, and stops cleanly on SIGTERM. The
 * binaries and config are copied into root/bin, and the settings file is copied in only three
 * seconds after the start. The test then waits for a Result in the Service table, sends SIGTERM,
 * and checks both the stored result and the single log file.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static zalreTec.Tests.TestSetup;

namespace zalreTec.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceKeepsRunningUntilItsSettingsAreWrittenThenSignsInSyncsAndStopsOnSigterm()
        {
            Prepare("Service", new[] { "9001", "Ives", "9001-001", "Lease", null });
            // The program as installed: its own folder with bin/, Settings/ and this project's
            // App.config, run by mono-service, which gives it an AppDomain of its own.
            string root = Path.Combine(Global.AppPath, "service");
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            Directory.CreateDirectory(Path.Combine(root, "Settings"));
            foreach (string file in Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)), true);
            File.Copy(System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(root, "bin", "zalreTec.exe.config"), true);

            // --no-daemon keeps mono-service in the foreground, so service.Id is the process that
            // the later SIGTERM reaches, and -l puts the lock file inside root.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + root + "/service.lock " + root + "/bin/zalreTec.exe") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process service = Process.Start(start))
            {
                // Its first ticks fail, as the settings file is only written after it starts.
                Thread.Sleep(3000);
                File.Copy(Global.UserSettingsPath, Path.Combine(root, "Settings", "settings.json"));
                // Polls at most 60 times, 500 ms apart, which is about 30 seconds, for a non-null
                // Result. If none appears, the loop just ends and the asserts below fail.
                for (int i = 0; i < 60 && Sql("SELECT Result FROM Service").Single() == null; i++)
                    Thread.Sleep(500);
                Thread.Sleep(2000);
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                Assert.True(service.WaitForExit(20000));
            }

            Assert.Equal(new[] { "Success" }, Sql("SELECT Result FROM Service"));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(root, "Logs"), "zalreTec2*.log").Single());
            Assert.Contains("Stopping service as requested.", log);
            Assert.DoesNotContain("[ERR]", log);
        }
    }
}
