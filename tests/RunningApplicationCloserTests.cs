using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class RunningApplicationCloserTests
    {
        // The closer's build output, beside this project's: bin/CONFIG/net48 in both.
        static readonly string closerExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "001_RunningApplicationCloser", "src", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "RunningApplicationCloser.exe");

        // Starts a copy of /bin/sleep under a unique file name, runs the closer with args
        // (NAME stands for that file name) and tells whether the copy has ended.
        static bool Ends(params string[] args)
        {
            // A unique file name, so the closer can match only this copy.
            string name = "sl" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string path = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", path);
            Process.Start("chmod", "+x " + path).WaitForExit();
            // The copy sleeps 60 seconds, so it ends within the test only if the closer ends it.
            Process target = Process.Start(path, "60");
            try
            {
                Process closer = Process.Start(new ProcessStartInfo("mono",
                    "\"" + closerExe + "\" " + string.Join(" ", args).Replace("NAME", name)) { UseShellExecute = false });
                closer.WaitForExit();
                Assert.Equal(0, closer.ExitCode);
                // True when the copy exits within 3 seconds of the closer finishing.
                return target.WaitForExit(3000);
            }
            finally
            {
                // Kills a copy that is still running, so it does not outlive the test.
                if (!target.HasExited) target.Kill();
                File.Delete(path);
            }
        }

        [Fact]
        public void KillOneEndsProcessesOfThatFileName()
        {
            Assert.True(Ends("1", "NAME"));
        }

        [Fact]
        public void OtherFirstArgumentClosesThem()
        {
            Assert.True(Ends("0", "NAME"));
        }

        [Fact]
        public void OwnerKeepsOnlyThatUsersProcesses()
        {
            Assert.True(Ends("1", "NAME", Environment.UserName));
            // The copy runs as the current user, so an owner of "nobody" must leave it running.
            Assert.False(Ends("1", "NAME", "nobody"));
        }

        [Fact]
        public void FewerThanTwoArgumentsDoNothing()
        {
            // With one argument the closer still exits with 0 but ends nothing.
            Assert.False(Ends("NAME"));
        }
    }
}
