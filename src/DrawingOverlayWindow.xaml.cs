/*
 * Runs a full-screen overlay for annotating the desktop: freehand ink lives on an InkCanvas, while
 * shapes, text boxes and a laser dot live on a separate canvas, and SetMode decides which of the
 * two receives input and whether the window lets clicks through. Every change is stored as an
 * AnnotationEdit pair of undo and redo closures through RecordEdit. Ink changes are stored as
 * whole before-and-after stroke snapshots, and shapes as insertions or removals at a canvas index.
 * An eraser drag collects its edits in a list, and FinishErasing wraps them into one entry, so
 * pending erasing and any open text box are settled before a mode change, undo or redo. The window
 * also shows white or black boards and saves desktop screenshots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dradetix;

public partial class DrawingOverlayWindow : Window
{
    /// <summary>
    /// Cursor mode is the click-through state set by EnableClickThrough, and several handlers skip
    /// it.
    /// </summary>
    private ToolMode _currentMode = ToolMode.Pen;
    private Color _currentColor = (Color)ColorConverter.ConvertFromString("#FF3B30");
    private double _strokeSize = 4;
    /// <summary>
    /// Any newly recorded edit clears the redo stack; only Undo and Redo move entries between the
    /// two stacks.
    /// </summary>
    private readonly Stack<AnnotationEdit> _undoStack = new();
    private readonly Stack<AnnotationEdit> _redoStack = new();
    /// <summary>
    /// Holds the stroke set as of the last StrokesChanged, so it is the "before" state for the next
    /// change; it stays current even during replay, because the handler updates it before
    /// RecordEdit decides whether to record.
    /// </summary>
    private Stroke[] _lastInk = Array.Empty<Stroke>();
    /// <summary>
    /// True only while Undo or Redo runs a closure, so the stroke and child changes that closure
    /// causes are not recorded as new edits.
    /// </summary>
    private bool _replayingHistory;
    /// <summary>
    /// When false, the drawing surface is collapsed and the window is forced click-through whatever
    /// the mode.
    /// </summary>
    private bool _annotationsVisible = true;
    /// <summary>
    /// Non-null only between an eraser press and FinishErasing; while set, RecordEdit gathers edits
    /// here instead of pushing them, so one drag undoes as one step.
    /// </summary>
    private List<AnnotationEdit>? _eraserEdits;
    private Point? _shapeStartPoint;
    private Shape? _previewShape;
    private TextBox? _activeTextBox;
    /// <summary>
    /// Last eraser position in a drag, so each move erases along the whole segment rather than only
    /// at sampled points.
    /// </summary>
    private Point? _previousEraserPoint;
    private sealed record AnnotationEdit(Action Undo, Action Redo);

    public DrawingOverlayWindow()
    {
        InitializeComponent();
        FitToWorkArea();
        // StaticPropertyChanged is a static event, so the handler is detached on Closed; otherwise
        // the event would keep this window referenced.
        SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        Closed += (_, _) => SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;

        // Ink stroke tracking
        MainInkCanvas.Strokes.StrokesChanged += (s, e) =>
        {
            // The closures capture these two arrays, so undo and redo restore exact stroke sets no
            // matter what happens to the live collection later.
            var before = _lastInk;
            var after = MainInkCanvas.Strokes.ToArray();
            _lastInk = after;
            RecordEdit(new AnnotationEdit(() => RestoreInk(before), () => RestoreInk(after)));
        };

        ShapesCanvas.MouseDown += ShapesCanvas_MouseDown;
        ShapesCanvas.MouseMove += ShapesCanvas_MouseMove;
        ShapesCanvas.MouseUp += ShapesCanvas_MouseUp;
        // Preview events on the surface reach the eraser logic even while the InkCanvas is the
        // hit-testable layer in Eraser mode, since the shape canvas is then disabled.
        DrawingSurface.PreviewMouseLeftButtonDown += Eraser_MouseDown;
        DrawingSurface.PreviewMouseMove += Eraser_MouseMove;
        // Releasing the button or leaving the surface ends the gesture and turns its batch into
        // one undo entry.
        DrawingSurface.PreviewMouseLeftButtonUp += (_, _) => FinishErasing();
        DrawingSurface.MouseLeave += (_, _) => FinishErasing();
        // The tool cursor is built for the current DPI scale, so it is rebuilt on a DPI change;
        // Cursor mode is skipped because SetMode would turn click-through off.
        DpiChanged += (_, _) => { if (_currentMode != ToolMode.Cursor) SetMode(_currentMode, _currentColor, _strokeSize); };
    }

    // While either board is shown the overlay covers the whole primary screen;
    // otherwise it covers the primary work area.
    private void FitToWorkArea()
    {
        // For example, with a 1920x1080 screen and a 40-pixel bottom taskbar, the window is
        // 1920x1040 normally and 1920x1080 while a board is visible.
        Rect workArea = WhiteboardOverlay.Visibility == Visibility.Visible
            || BlackboardOverlay.Visibility == Visibility.Visible
            ? new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight)
            : SystemParameters.WorkArea;
        Left = workArea.Left;
        Top = workArea.Top;
        Width = workArea.Width;
        Height = workArea.Height;
    }

    // Refit when the work area or the primary screen size changes.
    private void SystemParameters_StaticPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(SystemParameters.WorkArea):
            case nameof(SystemParameters.PrimaryScreenWidth):
            case nameof(SystemParameters.PrimaryScreenHeight):
                // Runs the refit synchronously on the window's dispatcher thread, since window
                // position and size must be set from that thread.
                Dispatcher.Invoke(FitToWorkArea);
                break;
        }
    }

    public void EnableClickThrough()
    {
        _currentMode = ToolMode.Cursor;
        Cursor = Cursors.Arrow;
        MainInkCanvas.Cursor = Cursors.Arrow;
        ShapesCanvas.Cursor = Cursors.Arrow;
        // EnsureHandle creates the native window handle if the window has not been shown yet, so
        // this works before the first Show.
        Win32.EnableClickThrough(new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle());
        MainInkCanvas.IsHitTestVisible = false;
        ShapesCanvas.IsHitTestVisible = false;

        LaserPointer.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Only the native window style changes here; SetMode calls this and then restores
    /// click-through if annotations are hidden.
    /// </summary>
    public void DisableClickThrough()
    {
        Win32.DisableClickThrough(new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle());
    }

    public void SetMode(ToolMode mode, Color color, double size)
    {
        // A mode the edition does not allow is ignored entirely, so the previous mode, color and
        // size stay in effect.
        if (!ProductEdition.CanUse(mode)) return;

        // Complete any unfinished eraser gesture before the cursor and tool change.
        FinishErasing();
        // The open text box is kept when only color or size changes within Text mode, so repeated
        // SetMode calls with the same mode do not cut off typing.
        if (mode != _currentMode) CommitActiveTextBox();
        _currentMode = mode;
        _previousEraserPoint = null;
        _currentColor = color;
        _strokeSize = size;
        // ToolCursors.For takes the DPI scale and size, which is why the DpiChanged handler calls
        // this again.
        Cursor = ToolCursors.For(mode, VisualTreeHelper.GetDpi(this).DpiScaleX, size);
        MainInkCanvas.UseCustomCursor = true;
        MainInkCanvas.Cursor = Cursor;
        ShapesCanvas.Cursor = Cursor;

        DisableClickThrough();

        if (mode == ToolMode.Pen || mode == ToolMode.Highlighter || mode == ToolMode.Eraser)
        {
            MainInkCanvas.IsHitTestVisible = true;
            ShapesCanvas.IsHitTestVisible = false;
            LaserPointer.Visibility = Visibility.Collapsed;

            if (mode == ToolMode.Pen)
            {
                MainInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                MainInkCanvas.DefaultDrawingAttributes = new DrawingAttributes
                {
                    Color = color,
                    Width = size,
                    Height = size,
                    IsHighlighter = false,
                    FitToCurve = true
                };
            }
            else if (mode == ToolMode.Highlighter)
            {
                MainInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                // The highlighter uses alpha 120 of 255 and four times the width; size 4 gives a
                // 16-pixel translucent stroke.
                MainInkCanvas.DefaultDrawingAttributes = new DrawingAttributes
                {
                    Color = Color.FromArgb(120, color.R, color.G, color.B),
                    Width = size * 4,
                    Height = size * 4,
                    IsHighlighter = true,
                    FitToCurve = true
                };
            }
            else if (mode == ToolMode.Eraser)
            {
                // EraseByStroke removes whole strokes; the diameter size*4 matches the shape
                // eraser, whose radius is size*2 in EraseShapes.
                MainInkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                MainInkCanvas.EraserShape = new EllipseStylusShape(size * 4, size * 4);
            }
        }
        else if (mode == ToolMode.Laser)
        {
            MainInkCanvas.IsHitTestVisible = false;
            // The shape canvas must be hit-testable here so its MouseMove reaches UpdateShape,
            // which moves the laser dot.
            ShapesCanvas.IsHitTestVisible = true;
            LaserPointer.Visibility = Visibility.Visible;
            LaserPointer.Fill = new SolidColorBrush(color);
            // Size 4 gives a 20-pixel dot.
            LaserPointer.Width = LaserPointer.Height = size * 5;
        }
        else if (mode == ToolMode.Text || mode == ToolMode.Rectangle || mode == ToolMode.Ellipse || mode == ToolMode.Arrow || mode == ToolMode.Line)
        {
            MainInkCanvas.IsHitTestVisible = false;
            ShapesCanvas.IsHitTestVisible = true;
            LaserPointer.Visibility = Visibility.Collapsed;
        }

        // SetMode always disables click-through above, so it is turned back on here when
        // annotations are hidden.
        if (!_annotationsVisible)
        {
            Win32.EnableClickThrough(new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle());
        }
    }

    public void SetAnnotationsVisible(bool visible)
    {
        _annotationsVisible = visible;
        DrawingSurface.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        // While hidden or in Cursor mode, the window stays click-through; otherwise SetMode
        // restores the hit-testing the current tool needs.
        if (!visible || _currentMode == ToolMode.Cursor)
            Win32.EnableClickThrough(new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle());
        else
            SetMode(_currentMode, _currentColor, _strokeSize);
    }

    private void Eraser_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_currentMode != ToolMode.Eraser || !_annotationsVisible) return;

        // Commit any unfinished gesture before recording the next one.
        FinishErasing();
        // Starts a new batch; the previous one was closed just above so the two gestures stay
        // separate undo entries.
        _eraserEdits = [];
        Point point = e.GetPosition(ShapesCanvas);
        // A press with no movement passes the same point twice, which EraseShapes treats as a
        // circle.
        EraseShapes(point, point);
        _previousEraserPoint = point;
    }

    private void Eraser_MouseMove(object sender, MouseEventArgs e)
    {
        if (_currentMode != ToolMode.Eraser || !_annotationsVisible || e.LeftButton != MouseButtonState.Pressed)
        {
            // Dropping the previous point means a move after the button was released never joins
            // up with an old drag.
            _previousEraserPoint = null;
            return;
        }

        Point point = e.GetPosition(ShapesCanvas);
        EraseShapes(_previousEraserPoint ?? point, point);
        _previousEraserPoint = point;
    }

    /// <summary>
    /// Removes each shape or text box whose area meets the eraser, checking children from last to
    /// first so RemoveAt does not shift indices that are still to be checked.
    /// </summary>
    private void EraseShapes(Point start, Point end)
    {
        // For example, size 4 gives radius 8, so the eraser is a 16-pixel-wide swept band with
        // round ends.
        double radius = _strokeSize * 2;
        for (int i = ShapesCanvas.Children.Count - 1; i >= 0; i--)
        {
            if (ShapesCanvas.Children[i] is not FrameworkElement element
                || ReferenceEquals(element, LaserPointer))
            {
                continue;
            }

            // Rendered geometry is in the element's own coordinates, so the eraser points are
            // translated into that space before the test.
            Point localStart = ShapesCanvas.TranslatePoint(start, element);
            Point localEnd = ShapesCanvas.TranslatePoint(end, element);
            Geometry eraserArea = localStart == localEnd
                ? new EllipseGeometry(localEnd, radius, radius)
                : new LineGeometry(localStart, localEnd).GetWidenedPathGeometry(
                    new Pen(Brushes.Black, radius * 2)
                    {
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round
                    });

            // The shape's outline is widened by its stroke thickness, so only the drawn line is
            // hit; erasing inside an unfilled rectangle or ellipse leaves it. Text boxes are hit
            // anywhere in their bounds, and any other element is never erased.
            Geometry? shapeArea = element is Shape shape
                ? shape.RenderedGeometry.GetWidenedPathGeometry(
                    new Pen(Brushes.Black, shape.StrokeThickness)
                    {
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round,
                        LineJoin = PenLineJoin.Round
                    })
                : element is TextBox
                ? new RectangleGeometry(new Rect(0, 0, element.ActualWidth, element.ActualHeight))
                : null;
            if (shapeArea is not null && shapeArea.FillContainsWithDetail(eraserArea) != IntersectionDetail.Empty)
            {
                // The removal index is captured for undo, and Math.Min clamps it if the canvas has
                // fewer children by then.
                int index = i;
                ShapesCanvas.Children.RemoveAt(i);
                RecordEdit(new AnnotationEdit(
                    () => ShapesCanvas.Children.Insert(Math.Min(index, ShapesCanvas.Children.Count), element),
                    () => ShapesCanvas.Children.Remove(element)));
            }
        }
    }

    private void ShapesCanvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed) return;

        // A click inside the text box being edited is left to the box so the caret can be placed,
        // instead of starting a new box.
        if (_activeTextBox is not null
            && e.OriginalSource is DependencyObject source
            && (ReferenceEquals(_activeTextBox, source) || _activeTextBox.IsAncestorOf(source)))
        {
            return;
        }

        Point pos = e.GetPosition(ShapesCanvas);

        if (_currentMode == ToolMode.Text)
        {
            StartText(pos);
            e.Handled = true;
        }
        else if (_currentMode is ToolMode.Rectangle or ToolMode.Ellipse or ToolMode.Arrow or ToolMode.Line)
        {
            BeginShape(pos);
        }
    }

    private void StartText(Point pos)
    {
        // Any earlier box is committed or discarded first, so at most one box is editable at a
        // time.
        CommitActiveTextBox();
        _activeTextBox = new TextBox
        {
            Foreground = new SolidColorBrush(_currentColor),
            Background = new SolidColorBrush(Color.FromArgb(160, 20, 20, 20)),
            BorderBrush = new SolidColorBrush(_currentColor),
            BorderThickness = new Thickness(1),
            FontSize = 22,
            FontWeight = FontWeights.Bold,
            MinWidth = 120,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            CaretBrush = Brushes.White
        };
        Canvas.SetLeft(_activeTextBox, pos.X);
        Canvas.SetTop(_activeTextBox, pos.Y);
        ShapesCanvas.Children.Add(_activeTextBox);
        _activeTextBox.Focus();
        // Enter is handled in the preview phase so it never reaches the box's own AcceptsReturn
        // handling.
        _activeTextBox.PreviewKeyDown += (s, args) =>
        {
            if (HandleTextKey(args.Key, Keyboard.Modifiers)) args.Handled = true;
        };
    }

    /// <summary>
    /// Returns true when it used the key. Shift+Enter replaces the selection with a line break; for
    /// example, with the caret at 5 and a two-character line break, the caret ends at 7. Plain
    /// Enter commits the box.
    /// </summary>
    private bool HandleTextKey(Key key, ModifierKeys modifiers)
    {
        if (key != Key.Return || _activeTextBox is null)
        {
            return false;
        }

        if ((modifiers & ModifierKeys.Shift) != 0)
        {
            int caret = _activeTextBox.SelectionStart;
            _activeTextBox.SelectedText = Environment.NewLine;
            _activeTextBox.CaretIndex = caret + Environment.NewLine.Length;
        }
        else
        {
            CommitActiveTextBox();
        }
        return true;
    }

    private void BeginShape(Point pos)
    {
        if (_currentMode is ToolMode.Rectangle or ToolMode.Ellipse or ToolMode.Arrow or ToolMode.Line)
        {
            _shapeStartPoint = pos;
            // Mouse capture keeps MouseMove and MouseUp coming to the canvas when the drag leaves
            // it, so FinishShape still runs.
            ShapesCanvas.CaptureMouse();
            if (_currentMode == ToolMode.Rectangle)
            {
                _previewShape = new Rectangle
                {
                    Stroke = new SolidColorBrush(_currentColor),
                    StrokeThickness = _strokeSize,
                    RadiusX = 4,
                    RadiusY = 4
                };
            }
            else if (_currentMode == ToolMode.Ellipse)
            {
                _previewShape = new Ellipse
                {
                    Stroke = new SolidColorBrush(_currentColor),
                    StrokeThickness = _strokeSize
                };
            }
            else if (_currentMode == ToolMode.Arrow)
            {
                _previewShape = new Path
                {
                    Stroke = new SolidColorBrush(_currentColor),
                    StrokeThickness = _strokeSize,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeLineJoin = PenLineJoin.Round,
                    Data = CreateArrowGeometry(pos, pos, _strokeSize),
                    IsHitTestVisible = false
                };
            }
            else if (_currentMode == ToolMode.Line)
            {
                _previewShape = new Line
                {
                    Stroke = new SolidColorBrush(_currentColor),
                    StrokeThickness = _strokeSize,
                    X1 = pos.X,
                    Y1 = pos.Y,
                    X2 = pos.X,
                    Y2 = pos.Y
                };
            }

            if (_previewShape is not null)
                ShapesCanvas.Children.Add(_previewShape);
        }
    }

    private void ShapesCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        Point pos = e.GetPosition(ShapesCanvas);
        UpdateShape(pos);
    }

    private void UpdateShape(Point pos)
    {
        if (_currentMode == ToolMode.Laser)
        {
            // Centers the dot on the pointer by offsetting half its size.
            Canvas.SetLeft(LaserPointer, pos.X - LaserPointer.Width / 2);
            Canvas.SetTop(LaserPointer, pos.Y - LaserPointer.Height / 2);
            return;
        }

        if (_shapeStartPoint == null || _previewShape == null) return;
        Point startPoint = _shapeStartPoint.Value;

        if (_previewShape is Path preview)
        {
            preview.Data = CreateArrowGeometry(startPoint, pos, preview.StrokeThickness);
        }
        else if (_previewShape is Line line)
        {
            line.X2 = pos.X;
            line.Y2 = pos.Y;
        }
        else if (_previewShape is Rectangle r)
        {
            // The corners are normalized so dragging in any direction works; start (100,50) to
            // (40,80) gives left 40, top 50, width 60 and height 30.
            double x = Math.Min(startPoint.X, pos.X);
            double y = Math.Min(startPoint.Y, pos.Y);
            double w = Math.Abs(pos.X - startPoint.X);
            double h = Math.Abs(pos.Y - startPoint.Y);
            Canvas.SetLeft(r, x);
            Canvas.SetTop(r, y);
            r.Width = w;
            r.Height = h;
        }
        else if (_previewShape is Ellipse el)
        {
            // The ellipse passes through the corners of the dragged box, so each axis is √2 times
            // the box side. Drag (0,0) to (100,60) gives 141.4 by 84.9 centered at (50,30).
            double w = Math.Abs(pos.X - startPoint.X) * Math.Sqrt(2);
            double h = Math.Abs(pos.Y - startPoint.Y) * Math.Sqrt(2);
            // A purely horizontal or vertical drag would give a flat ellipse, so it becomes a
            // circle whose diameter is the drag length.
            if (w < 1 || h < 1)
                w = h = (pos - startPoint).Length;

            // Stroke thickness is added to the bounds and half of it to the offset, so the
            // stroke's centerline lies on the computed ellipse and stays centered on the drag
            // midpoint.
            Canvas.SetLeft(el, (startPoint.X + pos.X - w - el.StrokeThickness) / 2);
            Canvas.SetTop(el, (startPoint.Y + pos.Y - h - el.StrokeThickness) / 2);
            el.Width = w + el.StrokeThickness;
            el.Height = h + el.StrokeThickness;
        }
    }

    private void ShapesCanvas_MouseUp(object sender, MouseButtonEventArgs e)
    {
        FinishShape(e.GetPosition(ShapesCanvas));
    }

    private void FinishShape(Point end)
    {
        if (_shapeStartPoint != null && _previewShape != null)
        {
            Point startPoint = _shapeStartPoint.Value;
            // Applies the release point, since the last MouseMove may not have reached it.
            UpdateShape(end);

            // A click that never moved draws nothing rather than an empty arrow.
            if (_previewShape is Path && (end - startPoint).Length < 1)
                ShapesCanvas.Children.Remove(_previewShape);

            if (ShapesCanvas.Children.Contains(_previewShape))
                RecordAddedShape(_previewShape);

            // Releasing capture and clearing both fields ends the drag, so later moves no longer
            // resize this shape.
            ShapesCanvas.ReleaseMouseCapture();
            _shapeStartPoint = null;
            _previewShape = null;
        }
    }

    /// <summary>
    /// Builds two open figures, the shaft and a V-shaped head at the end point; lengths under 1
    /// return an empty geometry.
    /// </summary>
    private static Geometry CreateArrowGeometry(Point start, Point end, double thickness)
    {
        Vector direction = end - start;
        double length = direction.Length;
        if (length < 1) return Geometry.Empty;

        direction.Normalize();
        Vector side = new(-direction.Y, direction.X);
        // For a 100-unit arrow with thickness 4: max(10, 12) = 12 and min(45, 12) = 12, so the
        // head is 12 long with barbs 6.6 to each side; on short arrows the 45% cap keeps the head
        // from passing the start.
        double head = Math.Min(length * 0.45, Math.Max(10, thickness * 3));
        double width = head * 0.55;
        Point left = end - direction * head + side * width;
        Point right = end - direction * head - side * width;

        var geometry = new StreamGeometry();
        using (StreamGeometryContext context = geometry.Open())
        {
            context.BeginFigure(start, isFilled: false, isClosed: false);
            context.LineTo(end, isStroked: true, isSmoothJoin: false);
            context.BeginFigure(left, isFilled: false, isClosed: false);
            context.LineTo(end, isStroked: true, isSmoothJoin: false);
            context.LineTo(right, isStroked: true, isSmoothJoin: false);
        }
        // Freezing makes the geometry read-only.
        geometry.Freeze();
        return geometry;
    }

    private void CommitActiveTextBox()
    {
        if (_activeTextBox != null)
        {
            // A box with only whitespace is removed with no undo entry.
            if (string.IsNullOrWhiteSpace(_activeTextBox.Text))
            {
                ShapesCanvas.Children.Remove(_activeTextBox);
            }
            else
            {
                // A committed box becomes a read-only transparent label that ignores the mouse, so
                // clicks pass to the canvas for the next tool.
                _activeTextBox.IsReadOnly = true;
                _activeTextBox.BorderThickness = new Thickness(0);
                _activeTextBox.Background = Brushes.Transparent;
                _activeTextBox.IsHitTestVisible = false;
                RecordAddedShape(_activeTextBox);
            }

            _activeTextBox = null;
        }
    }

    private void RestoreInk(Stroke[] strokes)
    {
        // Clear and Add each raise StrokesChanged; during replay that only refreshes the stroke
        // snapshot.
        MainInkCanvas.Strokes.Clear();
        MainInkCanvas.Strokes.Add(new StrokeCollection(strokes));
    }

    private void RecordAddedShape(UIElement element)
    {
        // The index is taken at record time so redo can reinsert the element at the same depth.
        int index = ShapesCanvas.Children.IndexOf(element);
        RecordEdit(new AnnotationEdit(
            () => ShapesCanvas.Children.Remove(element),
            () => ShapesCanvas.Children.Insert(Math.Min(index, ShapesCanvas.Children.Count), element)));
    }

    private void RecordEdit(AnnotationEdit edit)
    {
        if (_replayingHistory) return;

        _redoStack.Clear();
        // While an eraser gesture is open, edits go into its batch instead of the undo stack.
        if (_eraserEdits is not null)
        {
            _eraserEdits.Add(edit);
        }
        else
        {
            _undoStack.Push(edit);
        }
    }

    private void FinishErasing()
    {
        _previousEraserPoint = null;
        List<AnnotationEdit>? edits = _eraserEdits;
        _eraserEdits = null;
        // A gesture that erased nothing adds no undo entry.
        if (edits is null || edits.Count == 0) return;

        RecordEdit(new AnnotationEdit(
            () => { for (int i = edits.Count - 1; i >= 0; i--) edits[i].Undo(); },
            () => { foreach (AnnotationEdit edit in edits) edit.Redo(); }));
    }

    public void Undo()
    {
        // Finishing open work first makes it an entry of its own, so undo removes it before older
        // history.
        CommitActiveTextBox();
        FinishErasing();
        if (!_undoStack.TryPop(out AnnotationEdit? edit)) return;

        // The flag is reset in finally so a throwing closure cannot leave recording disabled.
        _replayingHistory = true;
        try
        {
            edit.Undo();
            _redoStack.Push(edit);
        }
        finally
        {
            _replayingHistory = false;
        }
    }

    public void Redo()
    {
        CommitActiveTextBox();
        FinishErasing();
        if (!_redoStack.TryPop(out AnnotationEdit? edit)) return;

        _replayingHistory = true;
        try
        {
            edit.Redo();
            _undoStack.Push(edit);
        }
        finally
        {
            _replayingHistory = false;
        }
    }

    public static System.Drawing.Bitmap CaptureDesktop()
    {
        // The virtual screen spans all monitors and may start at negative coordinates, so the copy
        // offsets by its origin into a bitmap starting at 0,0.
        var bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
        var screenshot = new System.Drawing.Bitmap(bounds.Width, bounds.Height);
        try
        {
            using var graphics = System.Drawing.Graphics.FromImage(screenshot);
            graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size, System.Drawing.CopyPixelOperation.SourceCopy);
            return screenshot;
        }
        catch
        {
            // The bitmap is disposed only on failure; on success the caller owns it.
            screenshot.Dispose();
            throw;
        }
    }

    public void ClearAll()
    {
        // The open text box is dropped without a commit, and the loop below removes it.
        _activeTextBox = null;
        _eraserEdits = null;
        // Clearing strokes raises StrokesChanged and records an edit, so the history is cleared
        // after this line to discard that entry.
        MainInkCanvas.Strokes.Clear();
        _undoStack.Clear();
        _redoStack.Clear();
        for (int i = ShapesCanvas.Children.Count - 1; i >= 0; i--)
        {
            // The laser dot is a fixed child and survives clearing.
            if (!ReferenceEquals(ShapesCanvas.Children[i], LaserPointer))
                ShapesCanvas.Children.RemoveAt(i);
        }
    }

    // ============================================================================
    // WHITEBOARD
    // ============================================================================

    public void ToggleWhiteboard()
    {
        WhiteboardOverlay.Visibility = WhiteboardOverlay.Visibility == Visibility.Visible
            ? Visibility.Collapsed
            : Visibility.Visible;
        // The boards are exclusive; the window is refit because a visible board makes it cover the
        // whole screen.
        BlackboardOverlay.Visibility = Visibility.Collapsed;
        FitToWorkArea();
    }

    public void ToggleBlackboard()
    {
        BlackboardOverlay.Visibility = BlackboardOverlay.Visibility == Visibility.Visible
            ? Visibility.Collapsed
            : Visibility.Visible;
        WhiteboardOverlay.Visibility = Visibility.Collapsed;
        FitToWorkArea();
    }

    // ============================================================================
    // SCREENSHOT
    // ============================================================================

    public void TakeScreenshot()
    {
        try
        {
            // The bitmap is disposed at the end of this block, after the clipboard copy and the
            // file save.
            using var screenshot = CaptureDesktop();

            System.Windows.Forms.Clipboard.SetImage(screenshot);

            var folder = ScreenshotSettings.Shared.Folder;
            System.IO.Directory.CreateDirectory(folder);
            var path = System.IO.Path.Combine(
                folder,
                $"Dradetix-{DateTime.Now:yyyyMMdd-HHmmss-fff}.png");
            screenshot.Save(path, System.Drawing.Imaging.ImageFormat.Png);

            System.Windows.MessageBox.Show(TextCatalog.T("copySuccess") + "\n" + path, "Dradetix", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            // Any failure in capture, clipboard, folder creation or save is shown in one message
            // instead of being thrown.
            System.Windows.MessageBox.Show(TextCatalog.T("error") + ": " + ex.Message, "Dradetix");
        }
    }
}
