using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model;

/// <summary>
/// Set of images of one type that share a palette and are rendered together.
/// </summary>
public interface IMultiGeoImageModel
{
    List<IGeoImageModel> ImageModels { get; set; }

    /// <summary>
    /// Stores the details of the palette use to paint all images.
    /// </summary>
    Palette CommonPalette { get; }

    /// <summary>
    /// Holds the type of images in this collection, etc.. Contour, Sss, or Bathy 
    /// </summary>
    GeoImageType ImageType { get; set; }

    IMultiGeoImageModel Load(bool includeSourceData = false);

    IMultiGeoImageModel Load(GeoImageType imageType, bool includeSourceData = false);

    /// <summary>
    /// Removes by id; RemoveImage instead marks an image so it can still be restored.
    /// </summary>
    void Delete(int imageId);

    void Add(IGeoImageModel img);
    void Save(IGeoImageModel img);
    void NotifyChanged(DataAction action, IGeoImageModel gim = null);
    void Clear();
    void Save();
    void DeleteAll();
    bool ImportImage(ImportImageArgs args);
    Palette CreatePalette();
    void DeletePalette();
    /// <summary>
    /// When true, all images render with shared arguments and the common palette.
    /// </summary>
    void RerenderAll(bool renderWithCommonArgs);
    Palette GetBestPalette();
    void LoadCachedData();
    /// <summary>
    /// Permanently deletes images marked by RemoveImage; RestoreRemovedImages undoes the mark
    /// instead.
    /// </summary>
    void DeleteRemovedImages();
    void RestoreRemovedImages();
    void RemoveImage(IGeoImageModel geoImageModel);
    IMultiGeoImageModel Refresh(bool withNotification = true);
}
