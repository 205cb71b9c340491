/*
 * Checks that each settings class saves its value to the path it is given, so that a new instance
 * on that path reads the value back. Each change raises Changed once, and an unsupported value is
 * refused without touching the saved one. The catalog test uses the process-wide shared language,
 * and the stroke-size test reads its allowed sizes from the toolbar XAML in the source tree.
 */
using System.Xml.Linq;

namespace Dradetix.Tests;

public class SettingsTests
{
    [Fact]
    public void SetLanguageSavesTheCodeForTheNextStart()
    {
        string path = TestSetup.TempPath("language.txt");
        var language = new AppLanguage(path);
        int changes = 0;
        language.Changed += (_, _) => changes++;

        language.SetLanguage("pt");

        Assert.Equal("pt", language.Code);
        Assert.Equal(1, changes);
        Assert.Equal("pt", new AppLanguage(path).Code);
    }

    [Fact]
    public void SetLanguageRefusesAnUnsupportedCodeAndKeepsTheSavedOne()
    {
        string path = TestSetup.TempPath("language.txt");
        var language = new AppLanguage(path);
        language.SetLanguage("es");

        // French is refused, and both the in-memory code and the file still hold "es".
        Assert.Throws<ArgumentOutOfRangeException>(() => language.SetLanguage("fr"));

        Assert.Equal("es", language.Code);
        Assert.Equal("es", new AppLanguage(path).Code);
    }

    [Fact]
    public void TextCatalogFollowsTheSharedLanguage()
    {
        // Started in French, which Dradetix does not translate.
        Assert.Equal("Pen", TextCatalog.T("pen"));
        // AppLanguage.Shared is shared by the whole test process, so the finally block restores
        // English even when an assertion fails.
        try
        {
            AppLanguage.Shared.SetLanguage("es");
            Assert.Equal("Lápiz", TextCatalog.T("pen"));
            AppLanguage.Shared.SetLanguage("pt");
            Assert.Equal("Lápis", TextCatalog.T("pen"));
            // A key with no entry comes back unchanged.
            Assert.Equal("noSuchKey", TextCatalog.T("noSuchKey"));
        }
        finally
        {
            AppLanguage.Shared.SetLanguage("en");
        }
    }

    [Fact]
    public void MinimizeOnCloseIsSavedAndAnnounced()
    {
        string path = TestSetup.TempPath("minimize-on-close.txt");
        var settings = new CloseSettings(path);
        int changes = 0;
        settings.Changed += (_, _) => changes++;

        settings.SetMinimizeOnClose(true);

        Assert.True(settings.MinimizeOnClose);
        Assert.Equal(1, changes);
        Assert.True(new CloseSettings(path).MinimizeOnClose);

        File.WriteAllText(path, "yes please");
        // Any text other than what SetMinimizeOnClose writes reads back as false.
        Assert.False(new CloseSettings(path).MinimizeOnClose);
    }

    [Fact]
    public void EveryToolbarStrokeSizeIsSavedAndOthersAreRefused()
    {
        string toolbar = Path.Combine("src", "MainWindow.xaml");
        string directory = AppContext.BaseDirectory;
        // Walks up from the test output folder until a parent directory holds src/MainWindow.xaml.
        while (!File.Exists(Path.Combine(directory, toolbar)))
            directory = Path.GetDirectoryName(directory)!;
        XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        // Finds the element whose x:Name is SizePalette and parses the Tag of each child button as
        // a size.
        var sizes = XDocument.Load(Path.Combine(directory, toolbar))
            .Descendants().Single(e => (string?)e.Attribute(xaml + "Name") == "SizePalette")
            .Elements().Select(button => double.Parse((string)button.Attribute("Tag")!)).ToArray();
        Assert.Equal(5, sizes.Length);
        string path = TestSetup.TempPath("stroke-size.txt");
        var settings = new StrokeSizeSettings(path);

        foreach (double size in sizes)
        {
            settings.SetSize(size);
            Assert.Equal(size, new StrokeSizeSettings(path).Size);
        }

        // 5 is not a toolbar size, and after the refusal the last size set stays both in memory
        // and on disk.
        Assert.Throws<ArgumentOutOfRangeException>(() => settings.SetSize(5));
        Assert.Equal(sizes[^1], settings.Size);
        Assert.Equal(sizes[^1], new StrokeSizeSettings(path).Size);
    }
}
