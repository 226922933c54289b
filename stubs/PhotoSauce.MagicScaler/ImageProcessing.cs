// Stands in for PhotoSauce.MagicScaler's image processing: MagicImageProcessor.ProcessImage with the
// settings the program sets (size, CropScaleMode.Max, interpolation, save format), handed on to WPF
// imaging (decode, TransformedBitmap, encoder), keeping the input's metadata named in MetadataNames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PhotoSauce.MagicScaler
{
    public enum CropScaleMode
    {
        /// <summary>Fit inside Width x Height, keeping the aspect ratio, without cropping.</summary>
        Max
    }

    public readonly struct InterpolationSettings
    {
        private InterpolationSettings(BitmapScalingMode mode)
        {
            ScalingMode = mode;
        }

        internal BitmapScalingMode ScalingMode { get; }

        public static InterpolationSettings Cubic => new InterpolationSettings(BitmapScalingMode.HighQuality);
    }

    public sealed class ProcessImageSettings
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public CropScaleMode ResizeMode { get; set; }

        public InterpolationSettings Interpolation { get; set; }

        public FileFormat SaveFormat { get; set; }

        public IEnumerable<string> MetadataNames { get; set; }
    }

    public static class MagicImageProcessor
    {
        /// <summary>Decodes the image, scales it to the settings' size and writes it in SaveFormat.</summary>
        public static void ProcessImage(byte[] imgBuffer, Stream outStream, ProcessImageSettings settings)
        {
            BitmapSource source;
            BitmapMetadata metadata;
            using (var input = new MemoryStream(imgBuffer))
            {
                source = BitmapDecoder.Create(input, BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad).Frames[0];
                metadata = KeepMetadata(source.Metadata as BitmapMetadata, settings.MetadataNames);
            }

            double scale = FitScale(source.PixelWidth, source.PixelHeight, settings.Width, settings.Height);
            BitmapSource output = source;
            if (scale != 1.0)
            {
                var scaled = new TransformedBitmap();
                scaled.BeginInit();
                scaled.Source = source;
                scaled.Transform = new ScaleTransform(scale, scale);
                RenderOptions.SetBitmapScalingMode(scaled, settings.Interpolation.ScalingMode);
                scaled.EndInit();
                output = scaled;
            }

            BitmapEncoder encoder = CreateEncoder(settings.SaveFormat);
            encoder.Frames.Add(BitmapFrame.Create(output, null, metadata, null));
            encoder.Save(outStream);
        }

        /// <summary>
        /// CropScaleMode.Max: the largest scale at which the image fits inside width x height; a
        /// size of 0 leaves that side free.
        /// </summary>
        private static double FitScale(int srcWidth, int srcHeight, int width, int height)
        {
            if (width <= 0 && height <= 0)
                return 1.0;
            double sx = width > 0 ? (double)width / srcWidth : double.MaxValue;
            double sy = height > 0 ? (double)height / srcHeight : double.MaxValue;
            return Math.Min(sx, sy);
        }

        /// <summary>
        /// The input's metadata at the names (WIC query paths, such as "/ifd" that holds a TIFF's
        /// GeoTIFF tags), in new metadata of the input's format; null when the input has none of them.
        /// </summary>
        private static BitmapMetadata KeepMetadata(BitmapMetadata source, IEnumerable<string> names)
        {
            if (source == null)
                return null;
            BitmapMetadata kept = null;
            foreach (string name in names)
            {
                if (!source.ContainsQuery(name))
                    continue;
                kept ??= new BitmapMetadata(source.Format);
                CopyQuery(source, kept, name);
            }
            return kept;
        }

        /// <summary>Copies one item, or a block with everything under it, tag by tag.</summary>
        private static void CopyQuery(BitmapMetadata source, BitmapMetadata kept, string query)
        {
            object value = source.GetQuery(query);
            if (value is not BitmapMetadata block)
            {
                kept.SetQuery(query, value);
                return;
            }
            if (!kept.ContainsQuery(query))
                kept.SetQuery(query, new BitmapMetadata(block.Format));
            foreach (string item in block)
                CopyQuery(source, kept, query + item);
        }

        private static BitmapEncoder CreateEncoder(FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Jpeg:
                    return new JpegBitmapEncoder();
                case FileFormat.Bmp:
                    return new BmpBitmapEncoder();
                case FileFormat.Tiff:
                    return new TiffBitmapEncoder();
                case FileFormat.Gif:
                    return new GifBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }
    }
}
