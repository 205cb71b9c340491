/*
 * Keeps the pen stroke width, defaulting to 4, in a small text file read once at construction.
 * Only the widths 2, 4, 6, 10 and 16 are accepted, both on load and in SetSize. Numbers are parsed
 * and written with the invariant culture, so the file reads the same under any regional format.
 */
using System.Globalization;
using System.IO;

namespace Dradetix;

public sealed class StrokeSizeSettings
{
    private readonly string _path;

    public double Size { get; private set; } = 4;

    public StrokeSizeSettings(string path)
    {
        _path = path;
        try
        {
            if (File.Exists(path) &&
                double.TryParse(File.ReadAllText(path),
                    CultureInfo.InvariantCulture, out var size) && IsValid(size))
                Size = size;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Keep the default size when the preference cannot be read cleanly.
        }
    }

    private static bool IsValid(double size) => size is 2 or 4 or 6 or 10 or 16;

    public void SetSize(double size)
    {
        if (!IsValid(size)) throw new ArgumentOutOfRangeException(nameof(size));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, size.ToString(CultureInfo.InvariantCulture));
        // Size changes only after the write succeeds, so a thrown error leaves the old width in
        // effect.
        Size = size;
    }

    public static StrokeSizeSettings Shared { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Dradetix", "stroke-size.txt"));
}
