using System.Globalization;
using System.Runtime.CompilerServices;

namespace Dradetix.Tests;

// Keeps the settings that Dradetix shares under one temporary folder, and starts
// it in a language that it does not translate.
internal static class TestSetup
{
    /// <summary>
    /// One folder per test run.
    /// </summary>
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "dradetix-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// A new subfolder per call, so tests never share files.
    /// </summary>
    public static string TempPath(string name) => Path.Combine(Root, Guid.NewGuid().ToString("N"), name);

    [ModuleInitializer]
    internal static void Init()
    {
        // On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the Shared settings
        // land under Root; a module initializer runs before any Shared instance is built.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "data")).FullName);
        // French has no translation, so texts fall back to English.
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("fr");
        // Cleanup is best effort; a locked file is left behind.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }
}
