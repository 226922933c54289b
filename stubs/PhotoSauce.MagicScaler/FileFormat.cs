// Stand-in for PhotoSauce.MagicScaler.FileFormat (the PhotoSauce.MagicScaler package is not served here):
// the image container formats an encoder can write.
namespace PhotoSauce.MagicScaler
{
    public enum FileFormat
    {
        Unknown,
        Jpeg,
        Png,
        Png8,
        Gif,
        Bmp,
        Tiff,
    }
}
