using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace MelviVio
{
    /// <summary>
    /// Where the launcher lives and how to put it there.
    /// </summary>
    public static class InstallEnvironment
    {
        const string UninstallRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// An existing install, found through its uninstall entry. Prefers the
        /// recorded install location; otherwise the uninstaller's folder.
        /// </summary>
        public static string FindExisting()
        {
            try
            {
                // Only per-user uninstall entries under CurrentUser are searched.
                using (var hkcu = Registry.CurrentUser.OpenSubKey(UninstallRoot))
                {
                    if (hkcu == null) return null;
                    foreach (var name in hkcu.GetSubKeyNames())
                    {
                        using (var k = hkcu.OpenSubKey(name))
                        {
                            // Only an exact DisplayName match counts. A subkey that vanished
                            // mid-loop gives null and is skipped.
                            if (k?.GetValue("DisplayName") as string != Product.Name) continue;

                            // The recorded InstallLocation is read from Software\{name} under
                            // CurrentUser, keyed by the uninstall subkey name.
                            using (var state = Registry.CurrentUser.OpenSubKey($@"Software\{name}"))
                            {
                                var loc = state?.GetValue("InstallLocation") as string;
                                if (!string.IsNullOrWhiteSpace(loc) && Directory.Exists(loc))
                                    return loc.TrimEnd('\\');
                            }
                            var unin = k.GetValue("UninstallString") as string;
                            if (string.IsNullOrWhiteSpace(unin)) continue;
                            // A quoted command takes the text between the first pair of quotes. An
                            // unquoted one takes everything up to the first ".exe", spaces included,
                            // or else up to the first space.
                            var end = unin.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                            var exe = unin.Trim().StartsWith("\"") ? unin.Trim().Substring(1).Split('"')[0] : end >= 0 ? unin.Substring(0, end + 4) : unin.Split(' ')[0];
                            var dir = Path.GetDirectoryName(exe);
                            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) return dir;
                        }
                    }
                }
            }
            catch { }
            // A missing key, no match, or any registry or IO error all give null.
            return null;
        }

        /// <summary>
        /// %LOCALAPPDATA%\Programs\zalroren-launcher.
        /// </summary>
        public static string DefaultDirectory()
        {
            var la = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(la, "Programs", Product.DefaultFolderName);
        }

        /// <summary>
        /// Turns whatever folder the picker returned into the install target.
        /// Picking Program Files means installing INTO Program Files, not beside it.
        /// </summary>
        public static string NormalizeChosen(string picked)
        {
            // Example: "D:\Games" gives "D:\Games\ZALROREN League 2027". A folder already named after
            // the product or "zalroren-launcher" is kept as is.
            var p = picked.TrimEnd('\\', '/');
            var leaf = Path.GetFileName(p);
            if (string.Equals(leaf, Product.Name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(leaf, Product.DefaultFolderName, StringComparison.OrdinalIgnoreCase))
                return p;
            // A bare drive such as "D:\" trims to "D:". Without the added backslash, Path.Combine
            // would build the drive-relative "D:ZALROREN League 2027".
            if (p.Length <= 3) p = p.TrimEnd(':') + ":";
            return Path.Combine(p.EndsWith(":") ? p + "\\" : p, Product.Name);
        }

        /// <summary>
        /// Proves writability by creating the folder and a probe file. Any exception, or a relative
        /// or blank path, gives false.
        /// </summary>
        public static bool CanWrite(string dir)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dir) || !Path.IsPathRooted(dir)) return false;
                var full = Path.GetFullPath(dir);
                var preexisting = Directory.Exists(full);
                Directory.CreateDirectory(full);
                var probe = Path.Combine(full, ".melvivio-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, "ok");
                File.Delete(probe);
                // don't leave just an empty folder behind when the choice is rejected
                if (!preexisting) { try { Directory.Delete(full); } catch { } }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Space available to the current user on the folder's drive. Null when the path or drive
        /// can't be resolved.
        /// </summary>
        public static long? FreeBytes(string dir)
        {
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir)));
                return drive.AvailableFreeSpace;
            }
            catch { return null; }
        }

        /// <summary>
        /// Matches the process name without ".exe". If the lookup fails, it counts as not running.
        /// </summary>
        public static bool IsLauncherRunning()
        {
            try
            {
                var name = Path.GetFileNameWithoutExtension(Product.ExeName);
                return Process.GetProcessesByName(name).Length > 0;
            }
            catch { return false; }
        }

        /// <summary>
        /// Stores the picked language as <c>{"language": ...}</c> in the
        /// launcher's roaming user-data folder.
        /// </summary>
        public static void WriteLanguageChoice(string lang)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Product.UserDataDir);
            Directory.CreateDirectory(dir);
            // Overwrites any earlier choice. The file is written as UTF-8 without a byte-order
            // mark.
            File.WriteAllText(Path.Combine(dir, Product.ChoiceFileName), "{\"language\":\"" + lang + "\"}", new UTF8Encoding(false));
        }

        public static void Launch(string dir)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(dir, Product.ExeName))
            {
                UseShellExecute = true,
                WorkingDirectory = dir,
            };
            // Failures to start are not caught here and reach the caller.
            Process.Start(startInfo);
        }

        public static void OpenUrl(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch { }
        }

        /// <summary>
        /// Returns 0 for a missing folder. Unreadable files are skipped, and a failure
        /// mid-enumeration returns the partial total.
        /// </summary>
        internal static long DirSize(string dir)
        {
            long total = 0;
            try
            {
                if (!Directory.Exists(dir)) return 0;
                foreach (var fi in new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    try { total += fi.Length; } catch { }
                }
            }
            catch { }
            return total;
        }
    }
}
