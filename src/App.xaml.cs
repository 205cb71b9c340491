/*
 * Starts the app by showing the toolbar window with a tray icon controller attached, and disposes
 * that controller on exit.
 */
using System.IO;
using System.Windows;

namespace Dradetix;

public partial class App : Application
{
    private TrayIconController? _trayIcon;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var toolbar = new MainWindow();
        // The startup helper gets the executable's path in the app's base directory.
        _trayIcon = new TrayIconController(toolbar,
            new WindowsStartup(Path.Combine(AppContext.BaseDirectory, "Dradetix.exe")));
        toolbar.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _trayIcon?.Dispose();
        base.OnExit(e);
    }
}
