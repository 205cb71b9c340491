/*
 * Puts the app in the notification area with a menu to show the toolbar window, toggle starting
 * with Windows, open settings and exit. Menu and double-click actions run on the toolbar's
 * dispatcher. A MainWindow uses its own restore and exit methods, while any other window is shown
 * directly or the application is shut down. Item texts follow AppLanguage.Shared through a handler
 * kept in a field, so Dispose can unsubscribe it before releasing the icon, menu and image.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace Dradetix;

public sealed class TrayIconController : IDisposable
{
    private readonly NotifyIcon _notifyIcon;
    private readonly ContextMenuStrip _menu;
    private readonly Icon _icon;
    private readonly EventHandler _languageChanged;

    public TrayIconController(Window toolbar, WindowsStartup startup)
    {
        var resource = System.Windows.Application.GetResourceStream(new Uri(
                "pack://application:,,,/Dradetix;component/Assets/Dradetix.ico"))
            ?? throw new InvalidOperationException("No se encontró el icono de Dradetix.");
        // The icon is cloned, so the copy held in _icon stays usable after the resource stream and
        // source icon are disposed here.
        using (resource.Stream)
        using (var source = new Icon(resource.Stream))
            _icon = (Icon)source.Clone();

        _menu = new ContextMenuStrip();
        var showItem = new ToolStripMenuItem("Mostrar Dradetix");
        showItem.Click += (_, _) => toolbar.Dispatcher.Invoke(() =>
        {
            if (toolbar is MainWindow main)
                main.RestoreFromTray();
            else
            {
                toolbar.Show();
                // A minimized window would stay minimized after Show, so its state is reset before
                // it is activated.
                if (toolbar.WindowState == WindowState.Minimized)
                    toolbar.WindowState = WindowState.Normal;
                toolbar.Activate();
            }
        });
        var startupItem = new ToolStripMenuItem("Arrancar con Windows") { Checked = startup.IsEnabled };
        startupItem.Click += (_, _) =>
        {
            try
            {
                // Toggles from the stored registry state, not the check mark, then re-reads it so
                // the mark matches what was written.
                startup.SetEnabled(!startup.IsEnabled);
                startupItem.Checked = startup.IsEnabled;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"{TextCatalog.T("error")}: {ex.Message}", "Dradetix",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        };
        // Resyncs the mark each time the menu opens, since the settings window can change the same
        // entry.
        _menu.Opening += (_, _) => startupItem.Checked = startup.IsEnabled;
        var settingsItem = new ToolStripMenuItem("Configuración…");
        settingsItem.Click += (_, _) =>
            toolbar.Dispatcher.Invoke(() => new SettingsWindow(startup) { Owner = toolbar }.ShowDialog());
        var exitItem = new ToolStripMenuItem("Salir de Dradetix");
        exitItem.Click += (_, _) => toolbar.Dispatcher.Invoke(() =>
        {
            if (toolbar is MainWindow main) main.ExitApplication();
            else System.Windows.Application.Current.Shutdown();
        });
        _menu.Items.AddRange([showItem, startupItem, settingsItem, new ToolStripSeparator(), exitItem]);

        _notifyIcon = new NotifyIcon
        {
            Icon = _icon,
            Text = "Dradetix — Suite de Dibujo",
            ContextMenuStrip = _menu,
            Visible = true
        };
        _notifyIcon.DoubleClick += (_, _) => toolbar.Dispatcher.Invoke(() =>
        {
            if (toolbar is MainWindow main) main.RestoreFromTray();
            else
            {
                toolbar.Show();
                if (toolbar.WindowState == WindowState.Minimized)
                    toolbar.WindowState = WindowState.Normal;
                toolbar.Activate();
            }
        });

        _languageChanged = (_, _) =>
        {
            showItem.Text = TextCatalog.T("showDradetix");
            startupItem.Text = TextCatalog.T("startup");
            settingsItem.Text = TextCatalog.T("settings");
            exitItem.Text = TextCatalog.T("exit");
            _notifyIcon.Text = TextCatalog.T("appTitle");
        };
        AppLanguage.Shared.Changed += _languageChanged;
        // Runs once right away, so the initial labels set above are replaced by catalog texts
        // before the menu is first seen.
        _languageChanged(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        // Hiding the icon first removes it from the notification area before the object is
        // disposed.
        _notifyIcon.Visible = false;
        AppLanguage.Shared.Changed -= _languageChanged;
        _notifyIcon.Dispose();
        _menu.Dispose();
        _icon.Dispose();
    }
}
