using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Model.Analysis;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Unity;

namespace ELREVEX.Model;

/// <summary>
/// One geo-referenced image with its data matrices, mask, palette and rendered bitmap, loaded from
/// and saved to the survey database.
/// </summary>
public interface IGeoImageModel
{
    /// <summary>
    /// GeoImage primary key
    /// </summary>
    int ImageId { get; set; }

    /// <summary>
    /// The name of the image (SN)
    /// </summary>
    string ImageName { get; set; }

    /// <summary>
    /// Contourm, Sss, or Bathy
    /// </summary>
    GeoImageType ImageType { get; set; }

    AnalysisSeries Series { get; set; }

    List<AnalysisSeries> SeriesList { get; set; }

    /// <summary>
    /// Exposed so the model can resolve further services.
    /// </summary>
    IUnityContainer Container { get; }

    /// <summary>
    /// When loaded, holds the image's orignal DB data
    /// </summary>
    GeoMatrix SourceData { get; set; }

    /// <summary>
    /// When loaded, holds image's refined data
    /// </summary>
    GeoMatrix RefinedData { get; set; }

    /// <summary>
    /// When loaded, hold the X Gradients data
    /// </summary>
    GeoMatrix GradientX { get; set; }

    /// <summary>
    /// When loaded, hold the Y Gradients data
    /// </summary>
    GeoMatrix GradientY { get; set; }

    /// <summary>
    /// Holds the illuminated data for the image
    /// </summary>
    GeoMatrix IlluminationData { get; set; }

    /// <summary>
    /// The image's mask that dictates valid and invalid data. Length must match SourceData.Length
    /// </summary>
    MathNet.Numerics.LinearAlgebra.Matrix<Single> Mask { get; set; }

    /// <summary>
    /// Timestamp of image rendering
    /// </summary>
    DateTime CreatedTime { get; set; }

    /// <summary>
    /// How to plot the geographic data, such as UTM, etc.
    /// </summary>
    ProjectionTypes ProjectionType { get; set; }

    /// <summary>
    /// Holds SPC that was used when imported 
    /// </summary>
    SurfacePlotArgs SurfacePlotOptions { get; set; }

    /// <summary>
    /// Read-only; derived from the image state rather than set directly.
    /// </summary>
    bool IsProjected { get; }

    /// <summary>
    /// Indicates whether this image is selected (i.e. for the new analysis feature)
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// Indicates whether this image should be shown in overview charts
    /// </summary>
    bool IsVisible { get; set; }

    /// <summary>
    /// The bitmap image for display in overview images.
    /// </summary>
    BitmapSource ImageSource { get; set; }

    /// <summary>
    /// current image width
    /// </summary>
    int ImageWidth { get; set; }

    /// <summary>
    /// current image height
    /// </summary>
    int ImageHeight { get; set; }

    /// <summary>
    /// Geographic extent; ScaleX and ScaleY convert its width and height to pixels, e.g. a width of
    /// 200 with ScaleX 5 gives 1000 pixels.
    /// </summary>
    GeoBounds Bounds { get; set; }

    /// <summary>
    /// Multiply bounds width by this to get pixel width.
    /// </summary>
    double ScaleX { get; set; }

    /// <summary>
    /// Multiply bounds height by this to get pixel height.
    /// </summary>
    double ScaleY { get; set; }

    /// <summary>
    /// Keeps track of the source data filename when user imports SPC matrix
    /// </summary>
    string SourceDataFileName { get; set; }

    /// <summary>
    /// The palette being used to colorize this image. For now, quantized 256 color WPF.
    /// </summary>
    Palette Palette { get; set; }

    /// <summary>
    /// Takes a flag so callers can pass a setting straight through; CreateIlluminationData takes
    /// the angle explicitly.
    /// </summary>
    void MaybeCreateIlluminationData(bool isIlluminated);

    /// <summary>
    /// Creates illumination data from SourceData and angle, storing results in Illumination matrix.
    /// </summary>
    void CreateIlluminationData(double angle);

    /// <summary>
    /// The parameterless overload leaves the statistics to the implementation; the other takes
    /// intensity, mean, σ and range so several images can share one normalisation.
    /// </summary>
    void NormalizeIlluminationData();

    /// <summary>
    /// Passing shared meanZ, σ, maxZ and minZ keeps images in a set on one scale.
    /// </summary>
    void NormalizeIlluminationData(double intensity, double meanZ, double σ, double maxZ, double minZ);

    /// <summary>
    /// Updates image to be source data with current configuration.
    /// Assumes either source data or GradientX are populated.
    /// </summary>
    void Render(Palette commonPalette = null);

    /// <summary>
    /// Updates image to be illumination only using current configuration.
    /// Assumes either source data or GradientX are populated.
    /// </summary>
    void RenderIlluminationOnly(SurfacePlotArgs args, Palette palette);

    /// <summary>
    /// Deletes the image in [perhaps asynchronous] fashion
    /// </summary>
    void Delete(bool withNotification = false);

    /// <summary>
    /// Persists the image; UpdateName returns whether the rename succeeded.
    /// </summary>
    void Save();

    bool UpdateName(string imageName);

    /// <summary>
    /// Render this geoImage as a byte array.
    /// </summary>
    byte[] ToByteArray(GeoImageFormats format, int newWidth = 0, int newHeight = 0);

    /// <summary>
    /// Does not fetch new data from DB, but creates illumination data and renders.
    /// </summary>
    IGeoImageModel LoadCachedData();


    /// <summary>
    /// Source data is optional because it can be large; pass true only when the raw matrix is
    /// needed.
    /// </summary>
    IGeoImageModel Reload(bool includeSourceData = false);

    /// <summary>
    /// Fills this model from a database entity and returns a model so calls can be chained.
    /// </summary>
    IGeoImageModel Load(GeoImage geoImage, bool includeSourceData = false);

    void Clear();

    /// <summary>
    /// Fetches imagery for the given bounds.
    /// </summary>
    void DownloadImage(GeoBounds geoBounds);

    bool ImportImage(ImportImageArgs args);

    /// <summary>
    /// maskColor is optional; sourceDataFileName defaults to empty when no SPC file is involved.
    /// </summary>
    bool ImportImage(GeoImageType imageType, string filePath, System.Windows.Media.Color? maskColor = null, string sourceDataFileName = "");
    /// <summary>
    /// Returns a new palette built for this image.
    /// </summary>
    Palette CreatePalette();

    /// <summary>
    /// Basically, maxZ - minZ, where both are masked.
    /// </summary>
    void CalcMaskedMaxMin(out double minZ, out double maxZ);

    /// <summary>
    /// Gets sorted Z values for sg.
    /// </summary>
    List<double> GetSortedZ();

    /// <summary>
    /// Render illumination only using provided matrix.
    /// </summary>
    BitmapSource RenderIlluminationOnly(GeoMatrix matrix, Palette palette = null,
        MathNet.Numerics.LinearAlgebra.Matrix<Double> illuminationMatrix = null);

    /// <summary>
    /// Loads image with contents of geoMatrix, then renders using geoMatrix's illumination, 
    /// or IlluminationData if null.
    /// </summary>
    BitmapSource RenderIlluminatedGeoMatrix(GeoMatrix matrix, Palette palette = null);


    /// <summary>
    /// Load given geoMatrix and render.
    /// </summary>
    BitmapSource RenderGeoMatrix(GeoMatrix matrix, Palette palette = null);

    /// <summary>
    /// Creates a bitmap from a geoMatrix (SPC), with palette and illumination if desired.
    /// </summary>
    WriteableBitmap BmpFromGeoMtx(GeoMatrix geoMatrix,
         Palette palette = null,
         MathNet.Numerics.LinearAlgebra.Matrix<Double> illuminationMatrix = null,
         Boolean illuminationOnly = false, Boolean isDiscrete = true);

    void SaveBmpToPng(BitmapSource bmp, string filePath);
    void CopyMetadata(IGeoImageModel img);
    /// <summary>
    /// maxZ and minZ set the value range mapped to the output colours.
    /// </summary>
    WriteableBitmap BmpFromMtx(MathNet.Numerics.LinearAlgebra.Matrix<double> mtx, double maxZ, double minZ);
    /// <summary>
    /// maskMtx must have the same shape as mtx.
    /// </summary>
    WriteableBitmap MaskedBmpFromMtx(MathNet.Numerics.LinearAlgebra.Matrix<double> mtx,
        MathNet.Numerics.LinearAlgebra.Matrix<double> maskMtx, double maxZ, double minZ);

    event PropertyChangedEventHandler PropertyChanged;
}
