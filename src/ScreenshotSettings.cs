/*
 * Resolves and stores the folder where screenshots are saved. The default comes from a per-user
 * shell folder registry value with environment variables expanded, or from Downloads under the
 * user profile when that value is absent. A text file at the given path overrides the default when
 * it holds an absolute path, and SetFolder validates, writes that file and only then updates
 * Folder.
 */
using System.IO;
using Microsoft.Win32;

namespace Dradetix;

public sealed class ScreenshotSettings(string path)
{
    public string Folder { get; private set; } = Load(path);

    private static string Load(string path)
    {
        using var shellFolders = Registry.CurrentUser.OpenSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders");
        var folder = Environment.ExpandEnvironmentVariables(
            shellFolders?.GetValue("{374DE290-123F-4565-9164-39C4925E467B}") as string ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));
        try
        {
            // A missing file, an unreadable file or a relative path all leave the registry or
            // Downloads default in place.
            if (File.Exists(path) && Path.IsPathFullyQualified(File.ReadAllText(path).Trim()))
                folder = File.ReadAllText(path).Trim();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Keep the default when the preference cannot be read cleanly.
        }
        return folder;
    }

    public void SetFolder(string folder)
    {
        if (!Path.IsPathFullyQualified(folder))
            throw new ArgumentException("Select an absolute folder path.", nameof(folder));
        var full = Path.GetFullPath(folder);
        // Only the preference file's parent directory is created here; the chosen screenshot
        // folder itself is not.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, full);
        Folder = full;
    }

    public static ScreenshotSettings Shared { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Dradetix", "screenshot-folder.txt"));
}
