/*
 * Runs the setup as a single-instance WPF app: a named per-session mutex blocks a second
 * interactive copy, while a --snapshot= argument skips the mutex and passes its value to
 * MainWindow.RunSnapshots instead of showing the window. Log appends timestamped lines to a temp
 * file and swallows any write error, and UI-thread exceptions are logged and marked handled.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace MelviVio
{
    public partial class App : Application
    {
        Mutex _single;

        public static string LogFile { get; } = Path.Combine(Path.GetTempPath(), "zalroren-league-setup.log");

        public static void Log(string line)
        {
            try { File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine); }
            catch { }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherUnhandledException += (s, ex) => { Log("ui-error " + ex.Exception); ex.Handled = true; };
            var snap = Array.Find(e.Args, a => a.StartsWith("--snapshot=", StringComparison.Ordinal));
            if (snap == null)
            {
                // If another process already holds this name, created is false and this copy exits
                // before logging or showing anything.
                _single = new Mutex(true, @"Local\ZalrorenLeague2027Setup", out var created);
                if (!created) { Shutdown(); return; }
            }
            Log("start " + Product.Version + " args=" + String.Join(" ", e.Args));
            var w = new MainWindow(e.Args);
            MainWindow = w;
            if (snap != null) { w.RunSnapshots(snap.Substring("--snapshot=".Length)); return; }
            w.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // _single stays null in snapshot runs, so nothing is released then.
            try { _single?.ReleaseMutex(); } catch { }
            base.OnExit(e);
        }
    }
}
