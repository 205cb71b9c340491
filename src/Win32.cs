/*
 * Holds the native helpers and small shared types used by the app. These cover toggling
 * click-through on a window's extended style, registering the app in the per-user Run key, the
 * list of tool modes, and the sales link constants.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dradetix;

public static class Win32
{
    public const int WS_EX_TRANSPARENT = 0x20;
    public const int WS_EX_TOOLWINDOW = 0x80;
    public const int GWL_EXSTYLE = -20;
    [DllImport("user32.dll")]
    public static extern int GetWindowLong(nint hwnd, int index);
    [DllImport("user32.dll")]
    public static extern int SetWindowLong(nint hwnd, int index, int newStyle);

    /// <summary>
    /// Reads the current extended style and ORs in the transparent flag, keeping the other style
    /// bits, so mouse input passes through the window.
    /// </summary>
    public static void EnableClickThrough(nint hwnd)
    {
        int ex = GetWindowLong(hwnd, GWL_EXSTYLE);
        SetWindowLong(hwnd, GWL_EXSTYLE, ex | WS_EX_TRANSPARENT);
    }

    public static void DisableClickThrough(nint hwnd)
    {
        int ex = GetWindowLong(hwnd, GWL_EXSTYLE);
        SetWindowLong(hwnd, GWL_EXSTYLE, ex & ~WS_EX_TRANSPARENT);
    }
}

public sealed class WindowsStartup(string executablePath, string registrySubKey = @"Software\Microsoft\Windows\CurrentVersion\Run")
{
    private const string ValueName = "Dradetix";

    public bool IsEnabled
    {
        get
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registrySubKey);
            // Only a value equal to the quoted executable path, ignoring case, counts as enabled;
            // an entry pointing at another path reads as off.
            return key?.GetValue(ValueName) is string value &&
                string.Equals(value, $"\"{executablePath}\"", StringComparison.OrdinalIgnoreCase);
        }
    }

    public void SetEnabled(bool enabled)
    {
        // CreateSubKey opens or creates the key, and deleting an absent value does not throw, so
        // disabling twice succeeds.
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registrySubKey, writable: true);
        if (enabled)
            key.SetValue(ValueName, $"\"{executablePath}\"", Microsoft.Win32.RegistryValueKind.String);
        else
            key.DeleteValue(ValueName, throwOnMissingValue: false);
    }
}

/// <summary>
/// ProductEdition.CanUse limits Line, Arrow, Rectangle and Ellipse to Pro, and ToolCursors gives
/// these four the Pen cursor.
/// </summary>
public enum ToolMode { Cursor, Pen, Highlighter, Eraser, Line, Arrow, Rectangle, Ellipse, Text, Laser }

public static class SalesInfo
{
    public const string Url = "https://drawing-suite.example";
    public const string WhatsAppUrl =
        "https://wa.me/10000000000?text=Hola%2C%20quiero%20comprar%20Dradetix%20Pro%20permanente%20por%20US%249.99.";
}
