/*
 * Integration tests that install a stub app at 1.0.0 into a fresh temporary folder, run the helper
 * from that app's version folder, and check the reported versions, the files an update leaves in
 * packages/, the progress percentages and the failure messages. xUnit builds a new instance per
 * test, so each test gets its own install, which the constructor creates and Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EasDataTransfer.DTO.Common;
using Xunit;

namespace SquirrelReleaseHelperStandard.Tests
{
    /// <summary>
    /// Runs the library from an app folder that stubs/install.sh lays out from stubs/feed at 1.0.0. The
    /// tests change the current directory, so they stay in this one class and never run in parallel.
    /// </summary>
    public class SquirrelUpdateHelperTests : IDisposable
    {
        private static readonly string ProjectRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private static readonly string Feed = Path.Combine(ProjectRoot, "stubs", "feed");
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SquirrelUpdateHelperTests()
        {
            // install.sh prints the app's version folder on standard output; the helper finds
            // Update.exe and packages relative to the current directory, so the test must run from
            // there.
            var install = Process.Start(new ProcessStartInfo("bash", new[] { Path.Combine(ProjectRoot, "stubs", "install.sh"), _root, Feed, "1.0.0" }) { RedirectStandardOutput = true });
            var appFolder = install.StandardOutput.ReadToEnd().Trim();
            install.WaitForExit();
            Assert.Equal(0, install.ExitCode);
            Directory.SetCurrentDirectory(appFolder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(ProjectRoot);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void CheckForUpdateFindsTheNewerReleases()
        {
            var result = new SquirrelUpdateHelper(Feed).CheckForUpdate(out var check);

            Assert.True(result.Successful, result.Message);
            Assert.Equal("1.0.0", check.CurrentVersion);
            Assert.Equal("1.2.0", check.FutureVersion);
            // The stub feed holds 1.1.0 and 1.2.0 above the installed 1.0.0; they come in
            // ascending order and the newest becomes FutureVersion.
            Assert.Equal(new[] { "1.1.0", "1.2.0" }, check.ReleasesToApply.Select(release => release.Version));
            Assert.True(check.NewVersionAvailable);
        }

        [Fact]
        public void UpdateAppliesTheNewestReleaseOnce()
        {
            var helper = new SquirrelUpdateHelper(Feed);
            var result = helper.Update();

            Assert.True(result.Successful, result.Message);
            Assert.Contains("MyApp-1.2.0-full.nupkg", File.ReadAllText(Path.Combine(_root, "packages", "RELEASES")));
            Assert.True(File.Exists(Path.Combine(_root, "packages", "MyApp-1.2.0-full.nupkg")));
            // The first update appended the 1.2.0 line to packages/RELEASES, so that version is
            // now current and a second call finds nothing to apply.
            Assert.Equal("No new version available", helper.Update().Message);
        }

        [Fact]
        public async Task UpdateWithProgressReportsPercentagesThenFinishes()
        {
            var percentages = new List<int>();
            var finished = new TaskCompletionSource<OperationResult>();

            new SquirrelUpdateHelper(Feed).UpdateWithProgress(
                progress => { if (progress.Progress.HasValue) percentages.Add(progress.Progress.Value); },
                finished.SetResult);

            // WaitAsync makes a callback that never arrives fail the test instead of hanging it.
            var result = await finished.Task.WaitAsync(TimeSpan.FromMinutes(1));
            Assert.True(result.Successful, result.Message);
            // Two releases to apply give (1*100)/2 = 50 and (2*100)/2 = 100; reports without a
            // value are skipped.
            Assert.Equal(new[] { 50, 100 }, percentages);

            // Without execute permission Update.exe cannot start, and that failure must still
            // reach the completion callback as an unsuccessful result.
            File.SetUnixFileMode(Path.Combine(_root, "Update.exe"), UnixFileMode.UserRead);
            var failed = new TaskCompletionSource<OperationResult>();
            new SquirrelUpdateHelper(Feed).UpdateWithProgress(progress => { }, failed.SetResult);
            Assert.False((await failed.Task.WaitAsync(TimeSpan.FromMinutes(1))).Successful);
        }

        [Fact]
        public void FailuresTellWhy()
        {
            var emptyFeed = Directory.CreateDirectory(Path.Combine(_root, "empty-feed")).FullName;
            var feedWithoutPackages = Directory.CreateDirectory(Path.Combine(_root, "feed-without-packages")).FullName;
            File.Copy(Path.Combine(Feed, "RELEASES"), Path.Combine(feedWithoutPackages, "RELEASES"));

            Assert.Equal("No result from update.exe", new SquirrelUpdateHelper(emptyFeed).CheckForUpdate(out _).Message);
            // This feed has RELEASES but no package files, so the stub exits with 1 at the first
            // copy.
            Assert.Equal("Retuncode from update.exe was not 0", new SquirrelUpdateHelper(feedWithoutPackages).Update().Message);

            var helper = new SquirrelUpdateHelper(Feed);
            // Removing one prerequisite at a time shows the check order: Update.exe first, then
            // the packages folder, then RELEASES, because each message names the earliest checked
            // item that is missing.
            File.Delete("..\\packages\\RELEASES");
            Assert.Equal("Releases file not found (..\\packages\\RELEASES)", helper.CheckForUpdate(out _).Message);
            File.Delete("..\\packages");
            Assert.Equal("Packages folder not found (..\\packages)", helper.CheckForUpdate(out _).Message);
            File.Delete("..\\Update.exe");
            Assert.Equal("Update.exe not found (..\\Update.exe)", helper.CheckForUpdate(out var check).Message);
            // On these failures the out value stays null.
            Assert.Null(check);
        }
    }
}
