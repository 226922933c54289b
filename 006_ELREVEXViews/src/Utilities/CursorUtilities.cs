using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELREVEX.Views.Utilities;

public class CursorUtilities
{
    public static Cursor CreateCursor(string relativeUri)
    {
        return new Cursor(Application.GetResourceStream(new Uri(relativeUri, UriKind.Relative)).Stream);
    }

    public static Cursor CreateCursor(UIElement element, int xHotSpot, int yHotSpot)
    {
        // An element outside the visual tree has no size until it is measured and arranged, and
        // would render as nothing.
        element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        element.Arrange(new Rect(0, 0, element.DesiredSize.Width, element.DesiredSize.Height));

        // At 96 dpi, one pixel equals one device-independent unit. The size is truncated, so 24.7
        // becomes 24.
        var rtb = new RenderTargetBitmap(
            (int) element.DesiredSize.Width, //width 
            (int) element.DesiredSize.Height, //height 
            96, //dpi x 
            96, //dpi y 
            PixelFormats.Pbgra32 // pixelformat 
            );
        rtb.Render(element);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(rtb));

        var pngStream = new MemoryStream();
        encoder.Save(pngStream);
        byte[] png = pngStream.ToArray();

        // A cursor stream needs the .cur header ahead of the PNG: the directory, then one entry
        // with the size, the hot spot and the image offset (22). A size of 256 is written as 0.
        var memoryStream = new MemoryStream();
        var writer = new BinaryWriter(memoryStream);
        writer.Write((short)0);
        writer.Write((short)2);
        writer.Write((short)1);
        writer.Write((byte)rtb.PixelWidth);
        writer.Write((byte)rtb.PixelHeight);
        writer.Write((short)0);
        writer.Write((short)xHotSpot);
        writer.Write((short)yHotSpot);
        writer.Write(png.Length);
        writer.Write(22);
        writer.Write(png);
        writer.Flush();
        memoryStream.Position = 0;

        // Returned when the PNG stream can't be read as a cursor.
        Cursor cursor = Cursors.None;
        try
        {
            cursor = new Cursor(memoryStream);
        }
        catch (Exception)
        {
        }

        memoryStream.Close();
        memoryStream.Dispose();

        return cursor;
    }

    /// <summary>Moves the cursor to the specified position relative to the element.</summary>
    /// <param name="position">Position of the cursor, relative to the <see cref="Visual"/>.</param>
    public static void SetCursorPosition(Visual relativeTo,Point position)
    {
        // PointToScreen gives physical screen pixels, which Forms Cursor.Position expects.
        // Math.Round rounds halves to even: 100.5 gives 100 and 101.5 gives 102.
        var pos = relativeTo.PointToScreen(position);

        int x = Convert.ToInt32(Math.Round(pos.X));
        int y = Convert.ToInt32(Math.Round(pos.Y));

        System.Windows.Forms.Cursor.Position = new System.Drawing.Point(x, y);
    }
}
