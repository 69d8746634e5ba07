/*
 * Checks Strings against the keys that the window's source asks for and against each language's
 * number formatting.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MelviVio;
using Xunit;

public class TextTests
{
    [Fact]
    public void EveryLanguageHasEveryKeyTheWindowAsksFor()
    {
        var code = Source.Read("src/MainWindow.xaml.cs");
        // Dotted keys wherever they stand, and the plain ones passed to S(...) and Strings.Format.
        var keys = Regex.Matches(code, "\"([a-z]+\\.[a-zA-Z]+)\"|\\bS\\(\"(\\w+)\"\\)|Format\\(_lang, \"(\\w+)\"")
            .Select(m => m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value)
            .Distinct().ToList();
        // 49 distinct keys. The number changes whenever the window's keys or this regex change.
        Assert.Equal(49, keys.Count);

        foreach (var lang in Strings.Languages)
            foreach (var key in keys)
                Assert.False(string.IsNullOrWhiteSpace(Strings.Get(lang, key)), lang + " " + key);
    }

    [Fact]
    public void FormatAndSizeFollowTheLanguagesCulture()
    {
        Assert.Equal("Schritt 1,5 von 4", Strings.Format("de", "stepOf", 1.5, 4));

        long gib = 1024L * 1024 * 1024;
        // gib * 6 / 5 is 1288490188 bytes, about 1.2 GiB, and "de" gives a decimal comma.
        Assert.Equal("1,2 GB", Strings.Size("de", gib * 6 / 5));
        // Below a gigabyte N0 shows no decimals, so only the rounding to 600 matters here.
        Assert.Equal("600 MB", Strings.Size("es", Product.InstallBytes));
    }

    [Fact]
    public void DetectTakesASupportedUiLanguageElseEnglish()
    {
        var old = CultureInfo.CurrentUICulture;
        try
        {
            // The region is dropped, so es-MX counts as "es".
            CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
            Assert.Equal("es", Strings.Detect());
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal("en", Strings.Detect());
        }
        finally { CultureInfo.CurrentUICulture = old; }
    }
}
