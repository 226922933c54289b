using ELREVEX.DataAccess;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Model.Analysis;
using ELREVEX.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Events;
using ELREVEX.Infrastructure.Logging;

namespace ELREVEX.Model;

/// <summary>
/// Holds every image of one GeoImageType, plus the palette they share when they are rendered
/// together. It listens for GeoImageChangedEvent and republishes changes as
/// MultiGeoImageChangedEvent.
/// </summary>
public class MultiGeoImageModel : IMultiGeoImageModel
{
    const double π = Math.PI;

    public List<IGeoImageModel> RemovedImages { get; set; } = new List<IGeoImageModel>();

    public MultiGeoImageModel(IUnityContainer container, IEventAggregator eventAggregator, ISurvey survey)
    {
        Container = container;
        EventAggregator = eventAggregator;
        Survey = survey;
        ImageModels = new List<IGeoImageModel>();
        EventAggregator.GetEvent<GeoImageChangedEvent>().Subscribe(OnGeoImageChanged);
    }

    /// <summary>
    /// Keeps ImageModels in step with changes made elsewhere. An add or a remove drops
    /// CommonPalette, because the old range may no longer cover the set.
    /// </summary>
    private void OnGeoImageChanged(GeoImageChangedEventArgs eventArgs)
    {
        // If the change is not for this type of image we need to ignore it
        if (eventArgs.ImageType != this.ImageType) return;

        switch (eventArgs.Action)
        {
            case DataAction.Add:
                ImageModels.Add((IGeoImageModel)eventArgs.GeoImageModel);
                CommonPalette = null;
                break;

            case DataAction.Delete:
                ImageModels.Remove((IGeoImageModel)eventArgs.GeoImageModel);
                CommonPalette = null;
                break;

            // AllRemoved returns before NotifyChanged. DeleteAll already publishes this action
            // itself.
            case DataAction.MultipleDeletes:
                return;
        }

        // Load is not republished, because Load and Refresh send their own notification once the
        // whole set is read.
        if (eventArgs.Action != DataAction.Load)
            NotifyChanged(eventArgs.Action, (IGeoImageModel)eventArgs.GeoImageModel);
    }

    #region Public Members

    protected IUnityContainer Container { get; private set; }
    protected IEventAggregator EventAggregator { get; private set; }

    #region IMultiGeoImageModel Members
    public ISurvey Survey { get; }

    public List<IGeoImageModel> ImageModels { get; set; }
    public Palette CommonPalette { get; private set; }

    /// <summary>
    /// Prefers the shared palette, then the palette of the first selected image, then that of the
    /// first image. Returns null when the list is empty and nothing was shared.
    /// </summary>
    public Palette GetBestPalette()
    {
        return CommonPalette
            ?? ImageModels.FirstOrDefault(im => im.IsSelected)?.Palette
            ?? ImageModels.FirstOrDefault()?.Palette;

    }

    public GeoImageType ImageType { get; set; }

    public IMultiGeoImageModel Load(bool includeSourceData)
    {
        return Load(ImageType, includeSourceData);
    }

    public IMultiGeoImageModel Load(GeoImageType imageType, bool includeSourceData = false)
    {
        // Set the underlying iamge type
        ImageType = imageType;

        // Load metadata for all images of given type.
        Load();

        // Optionally, load all serialized data
        if (includeSourceData)
            LoadCachedData();

        // Sent once for the whole set, not once per image.
        NotifyChanged(DataAction.Load);

        return this;
    }

    /// <summary>
    /// Clears the old models before replacing the list, so their handles are released. Rows whose
    /// model Load returns null are dropped.
    /// </summary>
    private IMultiGeoImageModel Load()
    {
        Clear();
        List<GeoImage> rows = GeoImageStorage.ReadGeoImages(ImageType.Name, false);
        ImageModels = rows.Select(img =>
            Container.Resolve<IGeoImageModel>().Load(img, false)
        ).Where(gim => gim != null)
        .ToList();

        LoadPalette(ImageType.Name);
        return this;
    }

    /// <summary>
    /// Refreshes all images with latest DB status. 
    /// Any images currently held by the object will be lost
    /// </summary>
    /// <returns></returns>
    public IMultiGeoImageModel Refresh(bool withNotification = true)
    {
        // The old models are copied before Load swaps the list, so the user's visibility and
        // selection can be moved onto the reloaded models.
        var previousImages = new List<IGeoImageModel>(ImageModels);
        Load();
        CopyVisibility(previousImages, ImageModels);
        // A shared palette only makes sense with two or more images, so a single image is not
        // re-rendered here.
        if (CommonPalette != null && ImageModels.Count > 1)
            RerenderAll(true);
        if (withNotification)
            NotifyChanged(DataAction.Load);
        return this;
    }

    /// <summary>
    /// Matches images by ImageId. Images that no longer exist after the reload are skipped.
    /// </summary>
    private static void CopyVisibility(List<IGeoImageModel> fromImages, List<IGeoImageModel> toImages)
    {
        foreach (var fromImage in fromImages)
        {
            var toImage = toImages.FirstOrDefault(to => to.ImageId == fromImage.ImageId);
            if (toImage != null)
            {
                toImage.IsVisible = fromImage.IsVisible;
                toImage.IsSelected = fromImage.IsSelected;
            }
        }
    }

    public void LoadCachedData()
    {
        foreach (IGeoImageModel image in ImageModels)
        {
            image.LoadCachedData();
        }
    }

    public void Add(IGeoImageModel img)
    {
        ImageModels.Add(img);
        // Only an existing shared palette is rebuilt, so that its range takes in the new image.
        // Without one, nothing is created.
        if (CommonPalette != null)
            CreatePalette();
        NotifyChanged(DataAction.Add, img);
    }

    public void Save(IGeoImageModel gim)
    {
        // This is a reference check, so a different instance with the same ImageId is still added.
        if (ImageModels.Find(img => img == gim) == null)
        {
            ImageModels.Add(gim);
            NotifyChanged(DataAction.Add, gim);
        }
        gim.Save();
    }

    /// <summary>
    /// When no image is given, the event carries this collection as its GeoImageModel.
    /// </summary>
    public void NotifyChanged(DataAction action, IGeoImageModel gim = null)
    {
        var evArgs = new MultiGeoImageChangedEventArgs
        {
            ImageType = ImageType,
            GeoImageModel = gim ?? (object)this,
            MultiGeoImageModel = this,
            Action = action,
        };
        if (gim != null)
            evArgs.ImageId = gim.ImageId;

        EventAggregator.GetEvent<MultiGeoImageChangedEvent>().Publish(evArgs);
    }

    private void LoadPalette(string imageType)
    {
        GeoImagePalette gip = GeoImagePaletteStorage.Read(imageType);
        if (gip == null) return;
        CommonPalette = Palette.FromXml(gip.PaletteObject);
    }

    /// <summary>
    /// Gets a copy of the meadata of all the models contained by
    /// this image
    /// </summary>
    /// <returns></returns>
    public List<IGeoImageModel> CopyMetadata()
    {
        var newModels = new List<IGeoImageModel>();
        foreach (var gim in ImageModels)
        {
            var newModel = Container.Resolve<IGeoImageModel>();
            newModel.CopyMetadata(gim);
            newModels.Add(newModel);
        }
        return newModels;
    }

    /// <summary>
    /// A replacement wipes every stored image of this type before the import, even if the import
    /// then fails.
    /// </summary>
    public bool ImportImage(ImportImageArgs args)
    {
        if (args.IsReplacement) DeleteAll();

        var gim = Container.Resolve<IGeoImageModel>(); // a new empty model
        if (gim.ImportImage(args))
        {
            Save(gim);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Deletes the image of the given type, including palettes and source
    /// data
    /// </summary>
    public void DeleteAll()
    {
        GeoImageStorage.DeleteAll(ImageType.Name);
        ImageModels.Clear();
        CommonPalette = null;
        NotifyChanged(DataAction.MultipleDeletes);
    }

    public void Delete(int imageId)
    {
        IGeoImageModel gim = ImageModels.SingleOrDefault(im => im.ImageId == imageId);
        if (gim == null) return;
        // This is read before the delete, because RerenderAll rebuilds CommonPalette.
        bool paletteExists = CommonPalette != null;
        gim.Delete(withNotification: true);
        ImageModels.Remove(gim);
        if (paletteExists)
        {
            RerenderAll(true);
        }
        // With one image or none left, a shared palette no longer applies.
        if (ImageModels.Count <= 1)
            CommonPalette = null;
    }

    /// <summary>
    /// To make sure we don't have ghost handles in memory, this
    /// clears all references to images
    /// </summary>
    public void Clear()
    {
        foreach (var gim in ImageModels)
        {
            gim.Clear();
        }
    }

    /// <summary>
    /// Saves all images. Called when a local palette is saved. Ensures
    /// changes are properly reflected
    /// </summary>
    public void Save()
    {
        foreach (var gim in this.ImageModels)
        {
            gim.Save();
        }
    }

    /// <summary>
    /// Returns double.MinValue when there are no images. GetMinGradient likewise returns
    /// double.MaxValue.
    /// </summary>
    public double GetMaxGradient()
    {
        double max = double.MinValue;
        foreach (var gim in ImageModels)
        {
            max = Math.Max(max, gim.GradientX.MaxZ);
            max = Math.Max(max, gim.GradientY.MaxZ);
        }
        return max;
    }

    public double GetMinGradient()
    {
        double min = double.MaxValue;
        foreach (var gim in ImageModels)
        {
            min = Math.Min(min, gim.GradientX.MinZ);
            min = Math.Min(min, gim.GradientY.MinZ);
        }
        return min;
    }

    /// <summary>
    /// Gets the most extreme gradients
    /// </summary>
    /// <param name="maxGrad"></param>
    /// <param name="minGrad"></param>
    public void GetGradientExtrema(out double maxGrad, out double minGrad)
    {
        maxGrad = double.MinValue;
        minGrad = double.MaxValue;
        foreach (var gim in ImageModels)
        {
            maxGrad = Math.Max(maxGrad, gim.GradientX.MaxZ);
            maxGrad = Math.Max(maxGrad, gim.GradientY.MaxZ);
            minGrad = Math.Min(minGrad, gim.GradientX.MinZ);
            minGrad = Math.Min(minGrad, gim.GradientY.MinZ);
        }
    }

    /// <summary>
    /// Gets the max and min or the source data found. This represents all the 
    /// units we've found, even ones we'll want to trim out up front through a palette
    /// </summary>
    /// <param name="maxZ"></param>
    /// <param name="minZ"></param>
    public void GetSourceDataExtrema(out double maxZ, out double minZ)
    {
        // If no image has source data, maxZ stays at double.MinValue and minZ at double.MaxValue.
        maxZ = double.MinValue;
        minZ = double.MaxValue;
        foreach (var gim in ImageModels.Where(im => im.SourceData != null))
        {
            maxZ = Math.Max(maxZ, gim.SourceData.MaxZ);
            minZ = Math.Min(minZ, gim.SourceData.MinZ);
        }
    }

    /// <summary>
    /// Removes palette from database for all images of the given
    /// type. This affects how the images are displayed.
    /// </summary>
    public void DeletePalette()
    {
        Palette.Delete(ImageType.Name);
        CommonPalette = null;
        NotifyChanged(DataAction.Edit);
    }

    /// <summary>
    /// Creates palette based on range found in all union of all images
    /// </summary>
    /// <returns></returns>
    public Palette CreatePalette()
    {
        // Works on a snapshot of the list. An empty set clears the shared palette instead of
        // building one.
        var images = ImageModels.ToList();
        if (!images.Any())
        {
            CommonPalette = null;
            return null;
        }

        // Only Field images get a non-linear palette, filled from every z value of the set.
        // Illumination intensity counts only for images that have illumination switched on.
        var palDef = new PaletteDefinition
        {
            IsLinear = ImageType != GeoImageTypes.Field,
            IsConstrained = images.Any(im => im.Palette?.IsConstrained ?? false),
            LowerLimit = images.Min(im => im.Palette?.MinZ) ?? 0,
            UpperLimit = images.Max(im => im.Palette?.MaxZ) ?? 0,
            IlluminationAngle = images.Max(im => im.Palette?.IlluminationAngle) ?? 0,
            IlluminationIntensity = images.Max(im => im.SurfacePlotOptions?.IsIlluminated ?? false ? im.Palette?.IlluminationIntensity ?? 0 : 0),
        };

        // If we didn't limit the data in the palette, we may need to
        // update upper and lower limits if illumination was set
        if (!palDef.IsConstrained)
        {
            // With no limits set, the range is widened to all source data, for example 2.5 to 40.0
            // across two images.
            GetSourceDataExtrema(out double maxZ, out double minZ);
            palDef.UpperLimit = maxZ;
            palDef.LowerLimit = minZ;
        }

        CommonPalette = new Palette(palDef);
        if (palDef.IsLinear)
        {
            CommonPalette.FillLinearPalette(palDef.UpperLimit, palDef.LowerLimit);
        }
        else
        {
            // Reads and sorts every finite z value from all images, which can be large.
            List<double> zValues = GetSortedZValues();
            CommonPalette.FillPaletteFromDoubles(zValues);
        }

        CommonPalette.Save(ImageType.Name);
        NotifyChanged(DataAction.Edit);
        return CommonPalette;
    }

    public List<double> GetSortedZValues()
    {
        var zValues = new List<double>();
        Logger.WriteLine("Get all field.xyz files...", LogCategory.TraceSurfacePlot);
        foreach (var gim in ImageModels)
        {
            if (gim.SourceData?.Matrix == null)
            {
                // If we lost our in-memory image data, try to reload from source
                gim.LoadCachedData();
                if (gim.SourceData?.Matrix == null) continue;
            }

            // NaN and infinities are left out, so they cannot skew the sorted values.
            zValues.AddRange(gim.SourceData.AsEnumerable().Where(z => !double.IsNaN(z) && !double.IsInfinity(z)));
        }

        Logger.WriteLine("Sorting xyz values...", LogCategory.TraceSurfacePlot);
        zValues.Sort();
        return zValues;
    }

    /// <summary>
    /// Re-renders all images after calculating a common palette
    /// </summary>
    public void RerenderAll(bool renderWithCommonArgs)
    {
        // Nothing is rendered or saved for an empty set.
        if (ImageModels.Count == 0) return;

        LoadCachedData();

        // After the cache load, images whose matrix is still missing or holds zero cells get their
        // surface plot regenerated first. ToList takes a snapshot before the commands run.
        foreach (var gim in ImageModels.Where(gim => gim.SourceData?.Matrix == null || gim.SourceData.Matrix.RowCount * gim.SourceData.Matrix.ColumnCount == 0).ToList())
        {
            ViewCommands.RegenerateSurfacePlot.Execute(gim);
        }

        // Passing false also deletes the stored shared palette.
        if (renderWithCommonArgs)
            CommonPalette = CreatePalette();
        else
            this.DeletePalette();

        RerenderImages(renderWithCommonArgs);

        // Each image is saved, so its new rendering is stored.
        Save();
    }

    private void RerenderImages(bool renderWithCommonArgs)
    {
        // This runs before the loop, so every image is rendered with the same merged angle and
        // intensity.
        var args = MergeRenderOptions();
        if (renderWithCommonArgs)
            this.CreateIlluminationMatrices(args.IlluminationAngle, args.IlluminationIntensity);

        //      render new surface plot
        //      create new bitmap
        foreach (var gim in ImageModels)
        {
            if (gim.Bounds == null || !gim.Bounds.IsValid())
            {
                User.Tell($"Skipping image {gim.ImageName} - missing source data", MessageTypes.Error);
                continue;
            }

            if (gim.SourceData == null || gim.RefinedData == null)
            {
                User.Tell($"Skipping image {gim.ImageName} - missing source data", MessageTypes.Error);
                continue;
            }

            if (gim.SurfacePlotOptions == null)
            {
                User.Tell($"Skipping image {gim.ImageName} - missing parameters", MessageTypes.Error);
                continue;
            }

            if (!renderWithCommonArgs)
            {
                gim.Render();
                continue;
            }

            // merge render options w/in a single-action scope
            var srfCache = gim.SurfacePlotOptions.Clone(); // backup other options that may have been set

            try
            {
                gim.SurfacePlotOptions.MergeRenderOptions(args);
                gim.Render(CommonPalette);
            }
            finally
            {
                gim.SurfacePlotOptions = srfCache; // don't write into actual SRF opts
            }
        }
    }

    #endregion
    #endregion // Public Members

    /// <summary>
    /// The image is kept in RemovedImages so that RestoreRemovedImages can bring it back.
    /// DeleteRemovedImages only forgets it.
    /// </summary>
    public void RemoveImage(IGeoImageModel geoImageModel)
    {
        RemovedImages.Add(geoImageModel);
        ImageModels.Remove(geoImageModel);
    }

    public void DeleteRemovedImages()
    {
        RemovedImages.Clear();
    }

    public void RestoreRemovedImages()
    {
        RemovedImages.ForEach(im => ImageModels.Add(im));
        RemovedImages.Clear();
    }

    /// <summary>
    /// Gets global rendering options. These may vary from image to
    /// image, in a multi-port context.
    /// </summary>
    /// <param name="baseOptions">The base options. Values from these options are used as the starting point. Subsequent options will override these settings.</param>
    /// <returns></returns>
    private SurfacePlotArgs MergeRenderOptions(SurfacePlotArgs baseOptions = null)
    {
        // The merge starts from a copy of the options of the last image, so that image's own
        // options are not changed. The last image's options are also merged into the copy.
        if (baseOptions == null) baseOptions = ImageModels.LastOrDefault().SurfacePlotOptions.Clone();
        foreach (var img in this.ImageModels)
        {
            baseOptions.MergeRenderOptions(img.SurfacePlotOptions);
        }
        return baseOptions;
    }

    /// <summary>
    /// Creates illumination data for all images managed by this object,
    /// using the provided args. Finds the total range of illumination data
    /// and uses it to normalize the data between -1 and 1 such that everything
    /// is contained in one palette. If the intensity provided is 0, no illumination
    /// data will be created.
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="intensity"></param>
    private void CreateIlluminationMatrices(double angle, double intensity)
    {
        // An intensity of exactly zero means no illumination, so no matrices are made.
        if (intensity == 0.0) return;

        // Find max & min of illum data
        double overallMax = double.MinValue;
        double overallMin = double.MaxValue;
        // In order to apply a uniform fix, we must accumulate a SumOfSquares for all images
        double σ, sumOfSquares = 0, sumOfSquareDiffs = 0;
        int count = 0;
        double runningTotal = 0;

        this.ImageModels.ForEach(gim =>
        {
            if (gim.RefinedData == null)
            {
                User.Tell($"Update {this.ImageType} image {gim.ImageName} before rendering.");
                // Images without refined or illumination data are skipped and do not count toward
                // the totals.
                return;
            }

            gim.CreateIlluminationData(angle);
            if (gim.IlluminationData == null)
            {
                User.Tell($"Update {this.ImageType} image {gim.ImageName} before rendering.");
                return;
            }

            overallMax = Math.Max(overallMax, gim.IlluminationData.MaxZ);
            overallMin = Math.Min(overallMin, gim.IlluminationData.MinZ);
            sumOfSquares += gim.IlluminationData.SumOfSquareZ;
            sumOfSquareDiffs += gim.IlluminationData.SumOfDifferencesSquared;
            runningTotal += gim.IlluminationData.Sum;
            count += gim.IlluminationData.RowCount * gim.IlluminationData.ColumnCount;
        });
        // The standard deviation is taken over every cell of all images, for example sqrt(800 /
        // 200) = 2.
        σ = Math.Sqrt(sumOfSquareDiffs / count);
        var mean = runningTotal / count;
        // Normalize the max & min to between 1 and -1, centering around zero, without
        // deforming the range.
        this.ImageModels.ForEach(gim => gim.NormalizeIlluminationData(intensity, mean, σ, overallMax, overallMin));
    }
}
