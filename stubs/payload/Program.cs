// Stand-in for the launcher's own silent setup, which the wizard embeds as payload.exe and which
// can't be had here. Called as InstallRunner calls it, /S [--no-desktop-shortcut] "/D=<folder>",
// it does a setup's real work: the launcher in the folder (a copy of this exe), the per-user
// uninstall entry that InstallEnvironment.FindExisting reads, and a desktop shortcut. Started
// without /S it stands in for the launcher itself and stays open until it is closed.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace MelviVio.Stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (!args.Contains("/S"))
            {
                Console.WriteLine(Product.Name + " (stand-in launcher). Close this window to end it.");
                Thread.Sleep(Timeout.Infinite);
            }
            try
            {
                var dir = args.FirstOrDefault(a => a.StartsWith("/D=", StringComparison.Ordinal))?.Substring(3);
                if (string.IsNullOrWhiteSpace(dir)) { Console.Error.WriteLine("no /D=<folder> given"); return 2; }

                Directory.CreateDirectory(dir);
                var exe = Path.Combine(dir, Product.ExeName);
                File.Copy(Assembly.GetEntryAssembly().Location, exe, true);

                // The entry's key also names Software\<key>, where FindExisting looks for the
                // recorded folder. The stand-in has no uninstaller: the entry names the launcher.
                const string Key = Product.DefaultFolderName;
                using (var k = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Key))
                {
                    k.SetValue("DisplayName", Product.Name);
                    k.SetValue("UninstallString", "\"" + exe + "\"");
                }
                using (var k = Registry.CurrentUser.CreateSubKey(@"Software\" + Key))
                    k.SetValue("InstallLocation", dir);

                if (!args.Contains("--no-desktop-shortcut"))
                {
                    var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
                    var link = shell.CreateShortcut(Path.Combine(desktop, Product.Name + ".lnk"));
                    link.TargetPath = exe;
                    link.WorkingDirectory = dir;
                    link.Save();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
        }
    }
}
