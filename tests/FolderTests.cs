/*
 * Tests three InstallEnvironment helpers against the real file system under the temp folder:
 * folder normalization, the write probe, and the saved language choice. Each test uses a
 * GUID-named folder, so runs don't collide, and puts back what it changes.
 */
using System;
using System.IO;
using System.Text;
using MelviVio;
using Xunit;

public class FolderTests
{
    [Fact]
    public void NormalizeChosenAppendsTheProductUnlessTheFolderIsNamedForIt()
    {
        var games = Path.Combine(Path.GetTempPath(), "Games");
        // The trailing "/" must be dropped before Product.Name is appended, or the result would
        // not equal the plain Path.Combine.
        Assert.Equal(Path.Combine(games, Product.Name), InstallEnvironment.NormalizeChosen(games + "/"));

        // The match ignores case: a folder already named for the product in lower case, or for the
        // default folder name in upper case, comes back unchanged.
        var named = Path.Combine(games, Product.Name.ToLowerInvariant());
        Assert.Equal(named, InstallEnvironment.NormalizeChosen(named));
        var launcher = Path.Combine(games, Product.DefaultFolderName.ToUpperInvariant());
        Assert.Equal(launcher, InstallEnvironment.NormalizeChosen(launcher));
    }

    [Fact]
    public void CanWriteProvesANewFolderWithoutLeavingIt()
    {
        var fresh = Path.Combine(Path.GetTempPath(), "mvtest-" + Guid.NewGuid().ToString("N"));
        // The probe must succeed for a folder that does not exist yet and then remove it again.
        Assert.True(InstallEnvironment.CanWrite(fresh));
        Assert.False(Directory.Exists(fresh));

        // Blank and relative paths are refused instead of probed.
        Assert.False(InstallEnvironment.CanWrite("  "));
        Assert.False(InstallEnvironment.CanWrite("relative/folder"));
    }

    [Fact]
    public void LanguageChoiceIsWrittenWithoutByteOrderMark()
    {
        var home = Path.Combine(Path.GetTempPath(), "mvtest-" + Guid.NewGuid().ToString("N"));
        var old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The folder must exist, or .NET gives no ApplicationData folder at all.
        Directory.CreateDirectory(home);
        // On Unix, .NET resolves ApplicationData from XDG_CONFIG_HOME, so the choice file lands
        // inside the temp folder. The old value is restored in finally because environment
        // variables are shared across the whole test process.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        try
        {
            InstallEnvironment.WriteLanguageChoice("de");
            var bytes = File.ReadAllBytes(Path.Combine(home, Product.UserDataDir, Product.ChoiceFileName));
            Assert.Equal("{\"language\":\"de\"}", Encoding.UTF8.GetString(bytes));
            // Checks the first byte directly, so any bytes written ahead of the JSON, a UTF-8 byte
            // order mark included, fail the test.
            Assert.Equal((byte)'{', bytes[0]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            Directory.Delete(home, true);
        }
    }
}
