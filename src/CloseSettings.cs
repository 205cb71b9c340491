/*
 * Keeps the minimize-on-close flag in a text file, loaded once by the constructor and rewritten by
 * SetMinimizeOnClose before Changed fires.
 */
using System;
using System.IO;

namespace Dradetix
{
    // Whether close buttons minimize to the notification area instead of exiting.
    public sealed class CloseSettings
    {
        private readonly string _path;
        public bool MinimizeOnClose { get; private set; }
        public event EventHandler Changed;
        /// <summary>
        /// A missing, unreadable or unparsable file leaves the flag false. The value is written as
        /// "True" or "False", and bool.TryParse reads either one back on the next start.
        /// </summary>
        public CloseSettings(string path) { _path = path; try { MinimizeOnClose = File.Exists(path) && bool.TryParse(File.ReadAllText(path), out var value) && value; } catch (IOException) { } catch (UnauthorizedAccessException) { } }
        public void SetMinimizeOnClose(bool enabled)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, enabled.ToString());
            MinimizeOnClose = enabled;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        public static CloseSettings Shared { get; } = new(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Dradetix", "minimize-on-close.txt"));
    }
}
