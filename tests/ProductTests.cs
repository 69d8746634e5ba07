/*
 * Checks Product and the XAML resources against the project's own files, read through Source.
 */
using System.Linq;
using System.Text.RegularExpressions;
using MelviVio;
using Xunit;

public class ProductTests
{
    [Fact]
    public void VersionIsTheBuildsAppVersion()
    {
        var built = Regex.Match(Source.Read("src/MelviVio.csproj"), "<Version>(.+)</Version>").Groups[1].Value;
        Assert.Equal(built, Product.Version);
    }

    [Fact]
    public void AppDefinesEveryResourceTheWindowLooksUp()
    {
        var defined = Regex.Matches(Source.Read("src/App.xaml"), "x:Key=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToHashSet();
        // Only one of the two groups matches in each hit, so joining them gives the resource key.
        var wanted = Source.Files("*.xaml").Concat(Source.Files("*.cs"))
            .SelectMany(f => Regex.Matches(System.IO.File.ReadAllText(f), "StaticResource (\\w+)|FindResource\\(\"(\\w+)\"\\)"))
            .Select(m => m.Groups[1].Value + m.Groups[2].Value)
            .ToHashSet();

        // A fixed count, so a lookup that stops matching the regex fails here instead of shrinking
        // the set and still passing Empty.
        Assert.Equal(15, wanted.Count);
        Assert.Empty(wanted.Except(defined));
    }
}
