using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Reads the project's own files, found from where this file sits.
/// </summary>
static class Source
{
    public static string Read(string relative, [CallerFilePath] string self = "") =>
        File.ReadAllText(Path.Combine(Path.GetDirectoryName(self), "..", relative));

    public static string[] Files(string pattern, [CallerFilePath] string self = "") =>
        Directory.GetFiles(Path.Combine(Path.GetDirectoryName(self), "..", "src"), pattern);
}
