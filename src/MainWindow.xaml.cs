/*
 * Runs a draggable toolbar that drives a separate transparent drawing overlay, sending it tool,
 * color, size and action choices. The current tool is recorded only as the button holding the
 * active style (_currentActiveBtn). GetCurrentMode maps that button back to a ToolMode, so a color
 * or size change can re-apply the same tool. Changes to the shared language or close setting rerun
 * RefreshLanguage, which ends in RefreshPalette and then SetTool. PaletteSettings keeps five color
 * strings in a JSON file and saves each change by writing a temp file and moving it over the old
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Dradetix
{
    public partial class MainWindow : Window
    {
        private DrawingOverlayWindow _overlay;
        private HotKeyManager _hotKeyManager;

        /// <summary>
        /// Starting color; RefreshPalette overwrites it from the button tagged "Selected", or with
        /// black outside Pro.
        /// </summary>
        private Color _currentColor = (Color)ColorConverter.ConvertFromString("#FF3B30");
        private double _strokeSize = 4;

        private Style _toolBtnStyle;
        private Style _toolBtnActiveStyle;
        /// <summary>
        /// The only record of the active tool; the toggle hotkey, BtnColor_Click, RefreshPalette
        /// and BtnSize_Click all read it.
        /// </summary>
        private Button _currentActiveBtn;
        private readonly CloseSettings _closeSettings;
        /// <summary>
        /// Set only by ExitApplication, so the Closing handler shuts down instead of hiding.
        /// </summary>
        private bool _exitRequested;
        private readonly StrokeSizeSettings _sizeSettings;

        public MainWindow() : this(CloseSettings.Shared) { }
        public MainWindow(CloseSettings closeSettings)
            : this(closeSettings, StrokeSizeSettings.Shared) { }

        public MainWindow(CloseSettings closeSettings, StrokeSizeSettings sizeSettings)
        {
            _closeSettings = closeSettings;
            _sizeSettings = sizeSettings;
            // The size is read before InitializeComponent; the loop below marks the size button
            // whose Tag equals it in invariant text, e.g. 4 becomes "4". If no Tag matches, every
            // size button stays inactive.
            _strokeSize = sizeSettings.Size;
            InitializeComponent();
            foreach (Button b in SizePalette.Children)
                b.Style = (Style)FindResource(b.Tag as string == _strokeSize
                    .ToString(System.Globalization.CultureInfo.InvariantCulture) ? "SizeBtnActive" : "SizeBtn");

            // Extraer los estilos de los botones solo para cambiar el color del fondo (activo/inactivo)
            _toolBtnStyle = (Style)FindResource("ToolBtn");
            _toolBtnActiveStyle = (Style)FindResource("ToolBtnActive");

            // Lanzar lienzo transparente interactivo atado a la ventana barra (Owner)
            _overlay = new DrawingOverlayWindow();
            // WPF only accepts an Owner that has already been shown, so Show must come before the
            // Owner assignment; as an owned window, the toolbar stays above the overlay.
            _overlay.Show();
            Owner = _overlay;

            // Set before SetTool so it is never null, even if SetTool returns early because the
            // edition rejects the pen.
            _currentActiveBtn = BtnPen;

            // Outside Pro the shape tools cannot be chosen.
            foreach (Button shapeButton in new[] { BtnLine, BtnArrow, BtnRect, BtnEllipse })
                shapeButton.IsEnabled = ProductEdition.IsPro;

            // Al cerrar la barra: ocultar si está configurado, si no liberar recursos
            Closing += (s, e) =>
            {
                // Closing from the window or BtnExit only hides both windows while MinimizeOnClose
                // is on; the flag from ExitApplication forces the real close path.
                if (!_exitRequested && _closeSettings.MinimizeOnClose)
                {
                    e.Cancel = true;
                    Hide();
                    _overlay.Hide();
                    return;
                }
                // Unsubscribing keeps the shared settings objects from calling back into a closed
                // window.
                _hotKeyManager?.Dispose();
                AppLanguage.Shared.Changed -= Preference_Changed;
                _closeSettings.Changed -= Preference_Changed;
            };
            // Closing the overlay is queued on the dispatcher, so it runs after the toolbar's
            // Closed handling has finished.
            Closed += (_, _) => _ = Dispatcher.BeginInvoke(new Action(() => _overlay.Close()));

            // RefreshLanguage below calls RefreshPalette and SetTool again, so the palette and
            // tool are applied twice at startup.
            SetTool(ToolMode.Pen, BtnPen);
            RefreshPalette();
            AppLanguage.Shared.Changed += Preference_Changed;
            _closeSettings.Changed += Preference_Changed;
            RefreshLanguage();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Global shortcuts: Ctrl+Shift+D toggles cursor and pen, Ctrl+Shift+C clears; the
            // handler tells them apart by the ids Register returns.
            _hotKeyManager = new HotKeyManager(this);
            int toggleId = _hotKeyManager.Register(HotKeyManager.MOD_CONTROL | HotKeyManager.MOD_SHIFT, Key.D);
            int clearId = _hotKeyManager.Register(HotKeyManager.MOD_CONTROL | HotKeyManager.MOD_SHIFT, Key.C);
            _hotKeyManager.HotKeyPressed += id =>
            {
                // Any tool other than cursor switches to cursor, and cursor always returns to pen;
                // e.g. highlighter → cursor → pen, not back to highlighter.
                if (id == toggleId) SetTool(_currentActiveBtn == BtnCursor ? ToolMode.Pen : ToolMode.Cursor,
                    _currentActiveBtn == BtnCursor ? BtnPen : BtnCursor);
                else if (id == clearId) _overlay.ClearAll();
            };
        }

        private void SetTool(ToolMode mode, Button targetBtn)
        {
            // A mode the edition rejects leaves button styles, _currentActiveBtn and the overlay
            // unchanged, and nothing is reported.
            if (!ProductEdition.CanUse(mode)) return;
            ResetActiveButtons();
            targetBtn.Style = _toolBtnActiveStyle;
            _currentActiveBtn = targetBtn;

            // Si es modo cursor, el lienzo se vuelve transparente al tacto
            if (mode == ToolMode.Cursor) _overlay.EnableClickThrough();
            else _overlay.SetMode(mode, _currentColor, _strokeSize);
        }

        /// <summary>
        /// A new tool button must be added here, in GetCurrentMode and in RefreshLanguage's tooltip
        /// list.
        /// </summary>
        private void ResetActiveButtons()
        {
            BtnCursor.Style = _toolBtnStyle;
            BtnPen.Style = _toolBtnStyle;
            BtnHighlighter.Style = _toolBtnStyle;
            BtnEraser.Style = _toolBtnStyle;
            BtnLine.Style = _toolBtnStyle;
            BtnArrow.Style = _toolBtnStyle;
            BtnRect.Style = _toolBtnStyle;
            BtnEllipse.Style = _toolBtnStyle;
            BtnText.Style = _toolBtnStyle;
            BtnLaser.Style = _toolBtnStyle;
        }

        // --- Controles de la barra ---
        private void Toolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
        private void BtnCursor_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Cursor, BtnCursor);
        private void BtnPen_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Pen, BtnPen);
        private void BtnHighlighter_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Highlighter, BtnHighlighter);
        private void BtnEraser_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Eraser, BtnEraser);
        private void BtnLine_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Line, BtnLine);
        private void BtnArrow_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Arrow, BtnArrow);
        private void BtnRect_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Rectangle, BtnRect);
        private void BtnEllipse_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Ellipse, BtnEllipse);
        private void BtnText_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Text, BtnText);
        private void BtnLaser_Click(object sender, RoutedEventArgs e) => SetTool(ToolMode.Laser, BtnLaser);

        /// <summary>
        /// These actions go straight to the overlay and leave the current tool and its styles as
        /// they are.
        /// </summary>
        private void BtnUndo_Click(object sender, RoutedEventArgs e) => _overlay.Undo();
        private void BtnRedo_Click(object sender, RoutedEventArgs e) => _overlay.Redo();
        private void BtnWhiteboard_Click(object sender, RoutedEventArgs e) => _overlay.ToggleWhiteboard();
        private void BtnBlackboard_Click(object sender, RoutedEventArgs e) => _overlay.ToggleBlackboard();
        private void BtnScreenshot_Click(object sender, RoutedEventArgs e) => _overlay.TakeScreenshot();
        private void BtnClear_Click(object sender, RoutedEventArgs e) => _overlay.ClearAll();

        private void BtnColor_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons with a SolidColorBrush background count; outside Pro, only BtnBlack is
            // accepted.
            if (sender is Button colorBtn && colorBtn.Background is SolidColorBrush scb)
            {
                if (!ProductEdition.IsPro && colorBtn != BtnBlack) return;
                _currentColor = scb.Color;
                // The "Selected" Tag is what RefreshPalette later reads back as the current color.
                // Below, the highlighter is re-applied through SetTool, cursor and eraser get no
                // color, and any other tool gets the new color directly.
                foreach (Button btn in ColorPalette.Children)
                    btn.Tag = btn == colorBtn ? "Selected" : null;

                // Tinte dinámico de modo resaltador sobre la marcha
                if (_currentActiveBtn == BtnHighlighter)
                    SetTool(ToolMode.Highlighter, BtnHighlighter);
                else if (_currentActiveBtn != BtnCursor && _currentActiveBtn != BtnEraser)
                    _overlay.SetMode(GetCurrentMode(), _currentColor, _strokeSize);
            }
        }

        /// <summary>
        /// Resets the first five palette buttons to fixed colors, so ColorPalette needs at least
        /// five Button children. In Pro, the one tagged "Selected" sets _currentColor; with none
        /// tagged, the color stays as it was.
        /// </summary>
        private void RefreshPalette()
        {
            string[] defaults = { "#FF3B30", "#0A84FF", "#30D158", "#FFD60A", "#FFFFFF" };
            for (int i = 0; i < 5; i++)
            {
                Button button = (Button)ColorPalette.Children[i];
                Color color = (Color)ColorConverter.ConvertFromString(defaults[i]);
                button.Background = new SolidColorBrush(color);
                button.Visibility = ProductEdition.IsPro ? Visibility.Visible : Visibility.Collapsed;
                // E.g. the second button gets the localized name, then "2 · #0A84FF".
                button.ToolTip = $"{TextCatalog.T("colorName")} {i + 1} · {defaults[i]}";
                if (button.Tag as string == "Selected") _currentColor = color;
            }
            // Outside Pro the five buttons are collapsed, a single column remains, and black is
            // forced as the color and selection.
            ColorPalette.Columns = ProductEdition.IsPro ? 3 : 1;
            if (!ProductEdition.IsPro)
            {
                _currentColor = Colors.Black;
                foreach (Button button in ColorPalette.Children) button.Tag = button == BtnBlack ? "Selected" : null;
            }
            // Re-applies the current tool so the overlay picks up the palette color.
            SetTool(GetCurrentMode(), _currentActiveBtn);
        }

        private void BtnSize_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must parse as an invariant integer; "4" works, but "4.5" or a missing Tag
            // makes the click do nothing.
            if (!(sender is Button sizeBtn &&
                sizeBtn.Tag is string tag &&
                double.TryParse(tag, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out double newSize)))
                return;
            // The size is saved first; on an I/O or access error the user sees a message and the
            // old size stays in memory, so the screen and the saved setting still agree. Other
            // exceptions are not caught.
            try { _sizeSettings.SetSize(newSize); }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            { MessageBox.Show(this, $"{TextCatalog.T("error")}: {ex.Message}", "Dradetix", MessageBoxButton.OK, MessageBoxImage.Error); return; }
            _strokeSize = newSize;
            foreach (Button btn in SizePalette.Children)
                btn.Style = (Style)FindResource(btn == sizeBtn ? "SizeBtnActive" : "SizeBtn");
            SetTool(GetCurrentMode(), _currentActiveBtn);
        }

        private void BtnVisibility_Click(object sender, RoutedEventArgs e)
        {
            // "visible" is the state before the click; the tools panel and the overlay's
            // annotations are toggled together, and the eye-off icon marks the hidden state.
            bool visible = ToolsPanel.Visibility == Visibility.Visible;
            ToolsPanel.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
            _overlay.SetAnnotationsVisible(!visible);
            BtnVisibility.Content = FindResource(visible ? "EyeOffIcon" : "EyeIcon");
            BtnVisibility.ToolTip = TextCatalog.T(visible ? "show" : "hide");
        }

        /// <summary>
        /// BtnPen and any button not listed here map to Pen.
        /// </summary>
        private ToolMode GetCurrentMode()
        {
            if (_currentActiveBtn == BtnCursor) return ToolMode.Cursor;
            if (_currentActiveBtn == BtnEraser) return ToolMode.Eraser;
            if (_currentActiveBtn == BtnLine) return ToolMode.Line;
            if (_currentActiveBtn == BtnArrow) return ToolMode.Arrow;
            if (_currentActiveBtn == BtnRect) return ToolMode.Rectangle;
            if (_currentActiveBtn == BtnEllipse) return ToolMode.Ellipse;
            if (_currentActiveBtn == BtnText) return ToolMode.Text;
            if (_currentActiveBtn == BtnLaser) return ToolMode.Laser;
            if (_currentActiveBtn == BtnHighlighter) return ToolMode.Highlighter;
            return ToolMode.Pen;
        }

        /// <summary>
        /// Goes through the Closing handler, so with MinimizeOnClose on it only hides.
        /// </summary>
        private void BtnExit_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Shows the overlay and then the toolbar again, undoing a minimize and bringing the
        /// toolbar to the front.
        /// </summary>
        public void RestoreFromTray()
        {
            _overlay.Show();
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        public void ExitApplication()
        {
            // The flag is set before Shutdown so the Closing handler runs its full cleanup instead
            // of cancelling.
            _exitRequested = true;
            Application.Current.Shutdown();
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // The executable path built from the base directory is handed to WindowsStartup;
            // ShowDialog blocks until the settings window closes.
            string executable = System.IO.Path.Combine(AppContext.BaseDirectory, "Dradetix.exe");
            new SettingsWindow(new WindowsStartup(executable), _closeSettings) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Both the language and the close setting feed RefreshLanguage; the close setting changes
        /// the exit tooltip.
        /// </summary>
        private void Preference_Changed(object sender, EventArgs e) => RefreshLanguage();

        private void RefreshLanguage()
        {
            Title = ProductEdition.Name + " — " + TextCatalog.T("appTitle");
            ShapesLabel.Text = TextCatalog.T("shapes");
            ActionsLabel.Text = TextCatalog.T("actions");
            ColorLabel.Text = TextCatalog.T("color");
            SizeLabel.Text = TextCatalog.T("size");
            DragHeader.ToolTip = TextCatalog.T("drag");
            foreach (var pair in new[]
            {
                (BtnCursor, "cursor"), (BtnPen, "pen"), (BtnHighlighter, "highlighter"), (BtnEraser, "eraser"),
                (BtnLine, "line"), (BtnArrow, "arrow"), (BtnRect, "rectangle"), (BtnEllipse, "ellipse"),
                (BtnText, "text"), (BtnLaser, "laser"), (BtnUndo, "undo"), (BtnRedo, "redo"),
                (BtnWhiteboard, "whiteboard"), (BtnBlackboard, "blackboard"), (BtnScreenshot, "screenshot"),
                (BtnClear, "clear"), (BtnBlack, "black"), (BtnSettings, "settings"), (BtnExit, "exit")
            }) pair.Item1.ToolTip = TextCatalog.T(pair.Item2);
            BtnVisibility.ToolTip = TextCatalog.T(ToolsPanel.Visibility == Visibility.Visible ? "hide" : "show");
            // The exit button's tooltip follows MinimizeOnClose, because exit only hides while it
            // is on.
            BtnExit.ToolTip = TextCatalog.T(_closeSettings.MinimizeOnClose ? "minimizeOnClose" : "exit");
            // E.g. the third size button with Tag "8" gets the localized level word followed by "3
            // · 8 px".
            for (int i = 0; i < SizePalette.Children.Count; i++)
                ((Button)SizePalette.Children[i]).ToolTip = $"{TextCatalog.T("level")} {i + 1} · {((Button)SizePalette.Children[i]).Tag} px";
            // Refreshes the color tooltips in the new language; this also re-applies the current
            // tool.
            RefreshPalette();
        }
    }

    public sealed class PaletteSettings
    {
        private static readonly string[] Defaults = { "#FF3B30", "#0A84FF", "#30D158", "#FFD60A", "#FFFFFF" };
        /// <summary>
        /// Stored as Dradetix\palette.json under the local application data folder.
        /// </summary>
        public static PaletteSettings Shared { get; } = new(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dradetix", "palette.json"));
        private readonly string _path;
        /// <summary>
        /// Cloned so that replacing entries never touches Defaults.
        /// </summary>
        private string[] _colors = (string[])Defaults.Clone();
        public event EventHandler? Changed;
        public PaletteSettings(string path)
        {
            _path = path;
            try
            {
                // A missing file keeps the defaults. A JSON null, or an array without exactly five
                // entries, is rejected by the pattern below.
                if (!System.IO.File.Exists(path)) return;
                string[]? loaded = System.Text.Json.JsonSerializer.Deserialize<string[]>(System.IO.File.ReadAllText(path));
                if (loaded is not { Length: 5 }) return;
                // Each string is parsed only to make sure it is valid: a bad entry throws, the
                // catch keeps the defaults, and the file is taken whole or not at all.
                foreach (string value in loaded) _ = (Color)ColorConverter.ConvertFromString(value);
                _colors = loaded;
            }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or
                System.Text.Json.JsonException or FormatException or NotSupportedException)
            { }
        }
        /// <summary>
        /// No range check here; an index outside 0–4 throws IndexOutOfRangeException.
        /// </summary>
        public Color GetColor(int index) => (Color)ColorConverter.ConvertFromString(_colors[index]);
        public void SetColor(int index, Color color)
        {
            if (index is < 0 or >= 5) throw new ArgumentOutOfRangeException(nameof(index));
            string[] next = (string[])_colors.Clone();
            // Alpha is dropped, so a half-transparent red is saved as "#FF0000".
            next[index] = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_path))!);
            // Writing to a temp file and then moving it over the target with overwrite means a
            // failed write leaves the old file in place.
            string temp = _path + ".tmp";
            System.IO.File.WriteAllText(temp, System.Text.Json.JsonSerializer.Serialize(next));
            System.IO.File.Move(temp, _path, true);
            // Memory and listeners are updated only after the file is saved; if saving throws,
            // _colors keeps its old values.
            _colors = next; Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
