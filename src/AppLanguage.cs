/*
 * Keeps the interface language code, read once from a text file when constructed and rewritten by
 * SetLanguage. TextCatalog reads Code through Shared, and Changed tells listeners when the code
 * changes.
 */
using System;
using System.Globalization;
using System.IO;

namespace Dradetix
{
    // The interface language preference, kept in a small text file.
    public sealed class AppLanguage
    {
        private readonly string _path;
        public string Code { get; private set; }
        public event EventHandler Changed;

        public AppLanguage(string path)
        {
            _path = path;
            Code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            try { if (File.Exists(path)) Code = File.ReadAllText(path).Trim(); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        public void SetLanguage(string code)
        {
            // Only these three codes can be saved, although the constructor may load any text. The
            // file is written before Code changes, so a failed write leaves the state and the
            // listeners untouched.
            if (code != "en" && code != "es" && code != "pt")
                throw new ArgumentOutOfRangeException(nameof(code));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, code);
            Code = code;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public static AppLanguage Shared { get; } = new(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Dradetix", "language.txt"));
    }
}
