using System;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace MelviVio
{
    /// <summary>
    /// The system's folder dialog, owned by the window behind the handle.
    /// </summary>
    internal static class FolderPicker
    {
        /// <summary>
        /// The folder the user chose, or null on cancel.
        /// </summary>
        public static string Pick(IntPtr owner, string title, string initial)
        {
            var dialog = new OpenFolderDialog { Title = title, InitialDirectory = initial };
            var window = HwndSource.FromHwnd(owner)?.RootVisual as Window;
            return dialog.ShowDialog(window) == true ? dialog.FolderName : null;
        }
    }
}
