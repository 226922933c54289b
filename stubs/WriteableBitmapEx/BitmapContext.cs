// Stands in for WriteableBitmapEx: BitmapContext, BitmapFactory and GetBitmapContext, over WPF's
// WriteableBitmap back buffer (32 bits a pixel).
using System;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Locks the bitmap's back buffer while it is open; disposing marks the whole bitmap dirty and
    /// unlocks it. WPF counts locks, so a context may be opened inside the caller's own Lock.
    /// </summary>
    public unsafe sealed class BitmapContext : IDisposable
    {
        private readonly WriteableBitmap _bitmap;
        private bool _disposed;

        public BitmapContext(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
            _bitmap.Lock();
            Width = bitmap.PixelWidth;
            Height = bitmap.PixelHeight;
            Pixels = (int*)bitmap.BackBuffer;
        }

        public WriteableBitmap WriteableBitmap => _bitmap;

        public int Width { get; }

        public int Height { get; }

        /// <summary>The pixels, row after row, as premultiplied ARGB ints.</summary>
        public int* Pixels { get; }

        public int Length => Width * Height;

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            _bitmap.Unlock();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>A new transparent bitmap at 96 dpi, premultiplied BGRA.</summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96,
                PixelFormats.Pbgra32, null);
        }
    }

    public static partial class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }

        /// <summary>The colour as one premultiplied ARGB int, the form the drawing calls take.</summary>
        public static int ConvertColor(Color color)
        {
            int a = color.A + 1;
            return (color.A << 24)
                   | ((byte)((color.R * a) >> 8) << 16)
                   | ((byte)((color.G * a) >> 8) << 8)
                   | (byte)((color.B * a) >> 8);
        }
    }
}
