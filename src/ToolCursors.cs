/*
 * Builds and caches mouse cursors for the drawing tools. For Pen, Highlighter and Eraser it draws
 * the matching icon geometry into a bitmap sized from stroke width and DPI, marks a dot at the
 * tool tip, and packs the pixels into an in-memory cursor image whose hotspot is that tip. The
 * shape tools reuse the Pen cursor, while Cursor, Text and Laser map to stock cursors. Results are
 * cached per mode and pixel size.
 */
using System.Buffers.Binary;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dradetix;

internal static class ToolCursors
{
    private static readonly Dictionary<(ToolMode Mode, int Size), Cursor> Cache = [];
    private static readonly ResourceDictionary Icons = new()
    {
        Source = new Uri("pack://application:,,,/Dradetix;component/Assets/Icons.xaml")
    };

    public static Cursor For(ToolMode mode, double dpiScale = 1, double size = 4)
    {
        if (mode == ToolMode.Cursor) return Cursors.Arrow;
        if (mode == ToolMode.Text) return Cursors.IBeam;
        if (mode == ToolMode.Laser) return Cursors.None;
        if (mode is ToolMode.Line or ToolMode.Arrow or ToolMode.Rectangle or ToolMode.Ellipse)
            mode = ToolMode.Pen;
        // Clamping to 24–240 keeps the size within the one-byte width and height fields written
        // below; for example, size 4 at scale 1.5 gives round(26 × 1.5) = 39.
        var pixels = Math.Clamp((int)Math.Round((22 + size) * dpiScale), 24, 240);
        var key = (mode, pixels);
        if (Cache.TryGetValue(key, out var cached)) return cached;

        // scale maps icon units so that 30 units span the bitmap; penTip is each icon's drawing
        // point in those units.
        var scale = pixels / 30.0;
        var penTip = mode is ToolMode.Highlighter ? new Point(3, 19) :
            mode is ToolMode.Eraser ? new Point(10.5, 21) : new Point(4, 20);
        // The hotspot lies pixels/8 right and pixels/12 down of the scaled icon tip; for 26 pixels
        // with the pen, x = round(3.25 + 4 × 0.867) = 7.
        var tip = new Point(Math.Round(pixels / 8.0 + penTip.X * scale),
            Math.Round(pixels / 12.0 + penTip.Y * scale));
        string resourceKey = mode switch
        {
            ToolMode.Pen => "PenIcon",
            ToolMode.Highlighter => "HighlighterIcon",
            ToolMode.Eraser => "EraserIcon",
            _ => throw new ArgumentOutOfRangeException(nameof(mode))
        };
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            // A wide white stroke drawn under a thin black one keeps the outline visible on both
            // dark and light backgrounds.
            var border = new Pen(Brushes.White, 3.5) { LineJoin = PenLineJoin.Round };
            var outline = new Pen(Brushes.Black, 1.7) { LineJoin = PenLineJoin.Round };
            context.PushTransform(new TranslateTransform(tip.X - penTip.X * scale,
                tip.Y - penTip.Y * scale));
            context.PushTransform(new ScaleTransform(scale, scale));
            var geometry = (Geometry)Icons[resourceKey];
            context.DrawGeometry(null, border, geometry);
            context.DrawGeometry(null, outline, geometry);
            context.Pop();
            context.Pop();
            context.DrawEllipse(Brushes.Black, new Pen(Brushes.White, dpiScale),
                tip, dpiScale, dpiScale);
        }

        // Each row of the 1-bit mask is padded to a multiple of 4 bytes, so 26 pixels need 4 bytes
        // per row and 39 pixels need 8.
        var rowBytes = (pixels + 31) / 32 * 4;
        var andBytes = rowBytes * pixels;
        var bitmap = new RenderTargetBitmap(pixels, pixels, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        var pixelData = new byte[pixels * pixels * 4];
        bitmap.CopyPixels(pixelData, pixels * 4, 0);
        using var memory = new MemoryStream();
        using var writer = new BinaryWriter(memory, System.Text.Encoding.UTF8, leaveOpen: true);
        // A six-byte header (reserved, type 2 for a cursor, one image) is followed by a 16-byte
        // entry holding the size, the hotspot, the data length and offset 22.
        writer.Write((ushort)0);
        writer.Write((ushort)2);
        writer.Write((ushort)1);
        writer.Write((byte)pixels);
        writer.Write((byte)pixels);
        writer.Write((ushort)0);
        writer.Write((ushort)tip.X);
        writer.Write((ushort)tip.Y);
        writer.Write(40 + pixelData.Length + andBytes);
        writer.Write(22);
        writer.Write(40);
        writer.Write(pixels);
        // The height is doubled because the colour rows and the mask rows are stacked in one
        // bitmap.
        writer.Write(pixels * 2);
        writer.Write((ushort)1);
        writer.Write((ushort)32);
        writer.Write(0);
        writer.Write(pixelData.Length + andBytes);
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);
        for (var y = pixels - 1; y >= 0; y--)
            writer.Write(pixelData, y * pixels * 4, pixels * 4);
        for (var y = pixels - 1; y >= 0; y--)
        {
            for (var byteIndex = 0; byteIndex < rowBytes; byteIndex++)
            {
                byte mask = 0;
                for (var bit = 0; bit < 8; bit++)
                {
                    var x = byteIndex * 8 + bit;
                    // A set bit marks a transparent pixel, covering both zero-alpha pixels and the
                    // padding beyond the width, filled most significant bit first.
                    if (x >= pixels || pixelData[(y * pixels + x) * 4 + 3] == 0) mask |= (byte)(1 << 7 - bit);
                }
                writer.Write(mask);
            }
        }
        writer.Flush();
        memory.Position = 0;
        // scaleWithDpi is false because the bitmap is already sized for the DPI scale.
        return Cache[key] = new Cursor(memory, false);
    }
}
