using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace MelviVio
{
    public sealed class InstallOptions
    {
        public string Directory;
        public bool DesktopShortcut;
    }

    public enum InstallPhase { Prepare, Unpack, Finish }

    /// <summary>
    /// One report of the run: Fraction is 0 to 1 of the whole bar.
    /// </summary>
    public sealed class InstallProgress
    {
        public double Fraction;
        public InstallPhase Phase;
    }

    /// <summary>
    /// Extracts the embedded installer to a temp folder and runs it silently
    /// (/S) into the chosen folder. Extraction is fast; the long installer run is
    /// progressed from the install folder growing toward the expected size.
    /// </summary>
    public sealed class InstallRunner
    {
        public InstallRunner(Action<string> log) { _log = log ?? (_ => { }); }
        readonly Action<string> _log;

        // Fraction of the bar that belongs to the (fast) extraction before the
        // installer takes over; the rest tracks the installer run.
        const double PrepareShare = 0.15;

        public Task<InstallResult> RunAsync(InstallOptions o, IProgress<InstallProgress> progress, bool demo)
        {
            // The work runs off the caller's thread, and progress comes back only through
            // IProgress.
            return Task.Run(() => demo ? Simulate(progress) : Run(o, progress));
        }

        InstallResult Simulate(IProgress<InstallProgress> progress)
        {
            // The demo makes 121 reports 45 ms apart, about 5.4 s, and touches no files.
            for (int i = 0; i <= 120; i++)
            {
                var f = i / 120.0;
                progress.Report(new InstallProgress
                {
                    Fraction = f,
                    Phase = f < PrepareShare ? InstallPhase.Prepare : f > 0.95 ? InstallPhase.Finish : InstallPhase.Unpack,
                });
                Thread.Sleep(45);
            }
            return new InstallResult { Outcome = InstallOutcome.Success };
        }

        InstallResult Run(InstallOptions o, IProgress<InstallProgress> progress)
        {
            // Checked before anything is extracted, so a running launcher costs no temp work.
            if (InstallEnvironment.IsLauncherRunning())
                return new InstallResult { Outcome = InstallOutcome.LauncherRunning };

            // A unique 8-hex-character temp folder. The finally block removes it on every path.
            var work = Path.Combine(Path.GetTempPath(), "melvivio-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            try
            {
                Directory.CreateDirectory(work);
                var payloadPath = Path.Combine(work, "zalroren-league-setup.exe");
                _log("extract → " + payloadPath);
                using (var src = Assembly.GetExecutingAssembly().GetManifestResourceStream(Product.PayloadResource))
                using (var dst = File.Create(payloadPath))
                {
                    if (src == null) return Fail("S-10");
                    var buffer = new byte[1024 * 1024];
                    // Math.Max keeps an empty resource from dividing by zero. Extraction fills
                    // only 0 to 0.15 of the bar.
                    long copied = 0, total = Math.Max(1, src.Length);
                    int n;
                    while ((n = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        dst.Write(buffer, 0, n);
                        copied += n;
                        progress.Report(new InstallProgress { Fraction = PrepareShare * copied / total, Phase = InstallPhase.Prepare });
                    }
                }

                // Point /D= at the folder the user picked.
                var target = o.Directory.TrimEnd('\\', '/');
                // The trailing separator is trimmed because "...\" right before the closing quote
                // would escape it. Example: /S --no-desktop-shortcut "/D=D:\Games\ZALROREN League
                // 2027".
                var args = "/S" + (o.DesktopShortcut ? "" : " --no-desktop-shortcut") + " \"/D=" + target + "\"";
                _log("run " + args);

                var before = InstallEnvironment.DirSize(o.Directory);
                var targetBytes = (double)Product.InstallBytes;
                // An existing folder over 30% of the expected size is treated as an upgrade.
                bool incremental = before > targetBytes * 0.30;   // upgrade, not a fresh install
                double last = PrepareShare;
                var sw = Stopwatch.StartNew();
                using (var p = Process.Start(new ProcessStartInfo(payloadPath, args) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    if (p == null) return Fail("S-11");
                    while (!p.WaitForExit(350))
                    {
                        var now = InstallEnvironment.DirSize(o.Directory);
                        // Once the folder shrinks below half its starting size, byte tracking
                        // turns back on.
                        if (incremental && now < before * 0.5) incremental = false;   // folder was wiped, not added to
                        // On an upgrade the folder size says little, so progress
                        // then follows elapsed time alone.
                        double fromBytes = incremental ? 0 : Math.Min(1.0, now / targetBytes);
                        // The time curve caps at 0.6 and reaches about 0.38 after 60 s.
                        double fromTime = 0.6 * (1 - Math.Exp(-sw.Elapsed.TotalSeconds / 60.0));
                        double f = Math.Max(fromBytes, fromTime);
                        // The bar never moves back, and it tops out at 0.15+0.82=0.97 until the
                        // final report sets 1.0.
                        last = Math.Max(last, PrepareShare + 0.82 * f);
                        progress.Report(new InstallProgress { Fraction = last, Phase = f > 0.95 ? InstallPhase.Finish : InstallPhase.Unpack });
                    }
                    _log("exit " + p.ExitCode + " after " + sw.Elapsed.TotalSeconds.ToString("0.0") + " s");
                    // Example: exit code 3 gives "S-23".
                    if (p.ExitCode != 0) return Fail("S-2" + p.ExitCode);
                }
                // A zero exit code alone isn't success; the launcher exe must exist in the target
                // folder.
                if (!File.Exists(Path.Combine(o.Directory, Product.ExeName))) return Fail("S-30");
                progress.Report(new InstallProgress { Fraction = 1.0, Phase = InstallPhase.Finish });
                return new InstallResult { Outcome = InstallOutcome.Success };
            }
            catch (Exception ex)
            {
                _log("error " + ex);
                return Fail("S-90");
            }
            finally
            {
                // Up to 5 delete attempts 400 ms apart, in case the finished installer still holds
                // its file.
                for (int i = 0; i < 5 && Directory.Exists(work); i++)
                {
                    try { Directory.Delete(work, true); } catch { Thread.Sleep(400); }
                }
            }
        }

        InstallResult Fail(string code) { _log("fail " + code); return new InstallResult { Outcome = InstallOutcome.Failed, Code = code }; }
    }
}
