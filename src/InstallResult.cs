/*
 * Result of an install run; Code identifies a failure.
 */
namespace MelviVio
{
    public enum InstallOutcome { Success, Failed, LauncherRunning }

    public sealed class InstallResult
    {
        public InstallOutcome Outcome;
        public string Code;
    }
}
