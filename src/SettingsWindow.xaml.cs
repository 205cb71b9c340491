/*
 * Binds the settings dialog to shared preference objects: the startup registry entry,
 * minimize-on-close, the screenshot folder and the app language. The constructor copies each
 * stored value into its control, then marks the window ready and fills all texts. Each toggle
 * handler writes through to its settings object and, on failure, restores the control to the
 * stored value and shows the error. RefreshTexts rebuilds every label whenever AppLanguage.Shared
 * raises Changed.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Dradetix;

public partial class SettingsWindow : Window
{
    private readonly WindowsStartup _startup;
    private readonly CloseSettings _closeSettings;
    /// <summary>
    /// Stays false while the constructor preselects the language item, so the SelectionChanged
    /// handler does not call SetLanguage with the value that is already current.
    /// </summary>
    private bool _ready;

    public SettingsWindow(WindowsStartup startup) : this(startup, CloseSettings.Shared) { }

    public SettingsWindow(WindowsStartup startup, CloseSettings closeSettings)
    {
        _closeSettings = closeSettings;
        InitializeComponent();
        _startup = startup;
        // Leaves 60 device-independent pixels of the work area free, so the dialog cannot grow
        // taller than the usable screen.
        MaxHeight = SystemParameters.WorkArea.Height - 60;
        StartupCheck.IsChecked = _startup.IsEnabled;
        MinimizeOnCloseCheck.IsChecked = _closeSettings.MinimizeOnClose;
        ScreenshotFolder.Text = ScreenshotSettings.Shared.Folder;
        // Selects the item whose Tag equals the current language code; if none matches, the picker
        // stays empty.
        foreach (ComboBoxItem item in LanguagePicker.Items)
            if ((string)item.Tag == AppLanguage.Shared.Code)
                LanguagePicker.SelectedItem = item;
        AppLanguage.Shared.Changed += Preference_Changed;
        // Unsubscribing on Closed stops the shared language object from keeping and updating a
        // closed window.
        Closed += (_, _) => AppLanguage.Shared.Changed -= Preference_Changed;
        _ready = true;
        RefreshTexts();
    }

    private void StartupCheck_Click(object sender, RoutedEventArgs e)
    {
        try { _startup.SetEnabled(StartupCheck.IsChecked == true); }
        catch (Exception ex)
        {
            // Re-reads the registry state rather than inverting the check, so after a failed write
            // the box shows what is actually stored.
            StartupCheck.IsChecked = _startup.IsEnabled;
            MessageBox.Show(this, $"{TextCatalog.T("error")}: {ex.Message}", "Dradetix",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void MinimizeOnCloseCheck_Click(object sender, RoutedEventArgs e)
    {
        try { _closeSettings.SetMinimizeOnClose(MinimizeOnCloseCheck.IsChecked == true); }
        catch (Exception ex)
        {
            MinimizeOnCloseCheck.IsChecked = _closeSettings.MinimizeOnClose;
            MessageBox.Show(this, $"{TextCatalog.T("error")}: {ex.Message}", "Dradetix",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Preference_Changed(object? sender, EventArgs e) => RefreshTexts();

    private void RefreshTexts()
    {
        Title = HeadingText.Text = TextCatalog.T("settings");
        LanguageLabel.Text = TextCatalog.T("language");
        StartupCheck.Content = TextCatalog.T("startup");
        StartupHelpText.Text = TextCatalog.T("startupHelp");
        MinimizeOnCloseCheck.Content = TextCatalog.T("minimizeOnClose");
        MinimizeOnCloseHelp.Text = TextCatalog.T("minimizeOnCloseHelp");
        ScreenshotsHeading.Text = TextCatalog.T("screenshots");
        BrowseFolder.Content = TextCatalog.T("browse");
        AboutHeading.Text = TextCatalog.T("about");
        AppTitleText.Text = ProductEdition.Name;
        WhatsAppButton.Visibility = ProductEdition.IsPro
            ? Visibility.Collapsed : Visibility.Visible;
        WhatsAppButton.Content = TextCatalog.T("getProWhatsApp");
        // ToString(3) gives major.minor.build, for example 1.2.0; a null version leaves only the
        // label and a space.
        VersionText.Text = $"{TextCatalog.T("version")} {typeof(App).Assembly.GetName().Version?.ToString(3)}";
        DescriptionText.Text = TextCatalog.T("description");
        ShortcutsText.Text = TextCatalog.T("shortcuts");
        DoneButton.Content = TextCatalog.T("done");
        AutomationProperties.SetName(ScreenshotFolder, TextCatalog.T("screenshots"));
        AutomationProperties.SetName(LanguagePicker, TextCatalog.T("language"));
    }

    private void LanguagePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores events raised during construction and when the selection is cleared; each item's
        // Tag holds its language code.
        if (!_ready || LanguagePicker.SelectedItem is not ComboBoxItem item) return;
        try { AppLanguage.Shared.SetLanguage((string)item.Tag); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "Dradetix", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    private void WhatsAppButton_Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo(SalesInfo.WhatsAppUrl) { UseShellExecute = true });
    }

    private void BrowseFolder_Click(object sender, RoutedEventArgs e)
    {
        using var dialog = new Forms.FolderBrowserDialog
        {
            SelectedPath = ScreenshotSettings.Shared.Folder,
            Description = TextCatalog.T("screenshots"),
            UseDescriptionForTitle = true
        };
        // The owner wrapper makes the WinForms folder dialog modal to this WPF window; a cancelled
        // dialog changes nothing.
        if (dialog.ShowDialog(new NativeOwner(this)) != Forms.DialogResult.OK) return;
        try
        {
            // SetFolder throws for a relative path or a failed write, and in that case the text
            // box keeps showing the old folder.
            ScreenshotSettings.Shared.SetFolder(dialog.SelectedPath);
            ScreenshotFolder.Text = ScreenshotSettings.Shared.Folder;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Dradetix", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Adapts a WPF window to the WinForms owner interface by reading its native handle on each
    /// access.
    /// </summary>
    private sealed class NativeOwner(Window owner) : Forms.IWin32Window
    {
        public nint Handle => new WindowInteropHelper(owner).Handle;
    }
}
