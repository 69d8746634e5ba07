/*
 * Runs InstallRunner end to end three ways: a demo run, a real run with no payload, and a real run
 * while a process with the launcher's name is alive. Reports collects the progress, which is
 * checked for order and end state. Each result is checked for its outcome and code. Every test
 * constructs the runner with null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelviVio;
using Xunit;

public class InstallTests
{
    // Collects reports on the runner's own thread, in the order they come.
    sealed class Reports : IProgress<InstallProgress>
    {
        public readonly List<InstallProgress> All = new List<InstallProgress>();
        /// <summary>
        /// The lock keeps concurrent Report calls from corrupting the list.
        /// </summary>
        public void Report(InstallProgress p) { lock (All) All.Add(p); }
    }

    [Fact]
    public async Task DemoRunSucceedsWithProgressThatOnlyClimbsToFinish()
    {
        var reports = new Reports();
        var result = await new InstallRunner(null).RunAsync(new InstallOptions { Directory = "/nowhere" }, reports, demo: true);

        Assert.Equal(InstallOutcome.Success, result.Outcome);
        Assert.Null(result.Code);
        var fractions = reports.All.Select(p => p.Fraction).ToList();
        // A sorted copy equals the original only if the fractions never decrease.
        Assert.Equal(fractions.OrderBy(f => f), fractions);
        // The last report must be exactly 1.0 in the Finish phase.
        Assert.Equal(1.0, reports.All.Last().Fraction);
        Assert.Equal(InstallPhase.Finish, reports.All.Last().Phase);
        Assert.Contains(reports.All, p => p.Phase == InstallPhase.Unpack);
    }

    [Fact]
    public async Task RealRunWithoutPayloadFailsWithS10AndCleansUp()
    {
        // Lists the temp folders named melvivio-* so the test can show the failed run left none
        // behind. The arrays are compared in order, so another process creating such a folder
        // meanwhile would fail the test.
        string[] Work() => Directory.GetDirectories(Path.GetTempPath(), "melvivio-*");
        var before = Work();
        var target = Path.Combine(Path.GetTempPath(), "mvtest-" + Guid.NewGuid().ToString("N"));

        var result = await new InstallRunner(null).RunAsync(new InstallOptions { Directory = target }, new Reports(), demo: false);

        Assert.Equal(InstallOutcome.Failed, result.Outcome);
        Assert.Equal("S-10", result.Code);
        Assert.Equal(before, Work());
        // The failed run must not leave the target folder behind either.
        Assert.False(Directory.Exists(target));
    }

    [Fact]
    public async Task RealRunStopsWhileTheLauncherRuns()
    {
        // Any program under the launcher's name counts as the launcher.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mvtest-" + Guid.NewGuid().ToString("N"))).FullName;
        // The extension is stripped so the copy runs under the bare launcher name, the way process
        // names appear.
        var fake = Path.Combine(dir, Path.GetFileNameWithoutExtension(Product.ExeName));
        // Relies on /bin/sleep, so the test needs a Unix system. With 30 as its argument, the copy
        // stays alive for the whole run.
        File.Copy("/bin/sleep", fake);
        using var launcher = Process.Start(fake, "30");
        try
        {
            var result = await new InstallRunner(null).RunAsync(new InstallOptions { Directory = dir }, new Reports(), demo: false);
            Assert.Equal(InstallOutcome.LauncherRunning, result.Outcome);
            // This outcome carries no error code.
            Assert.Null(result.Code);
        }
        finally
        {
            // Killed and waited for before the folder holding its file is deleted.
            launcher.Kill();
            launcher.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
