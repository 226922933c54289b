/*
 * Holds one geo-referenced raster image with the elevation grids behind it, and turns those grids
 * into a colored, optionally hill-shaded WPF bitmap. Render is the main path. It builds a palette
 * once, derives X/Y gradients and then tanh-normalized illumination from RefinedData, applies
 * Mask, and paints pixels in BmpFromGeoMtx, which also resets Bounds to the plot region. Save and
 * Load move the bitmap, bounds, scales and XML options through GeoImageStorage, while
 * LoadCachedData reads the grids from the database context on their own. GeoTIFF imports and
 * static-map downloads fill the same state and then call Save.
 */
using CsvHelper;
using Prism.Events;
using System.Runtime.Serialization;
using ELREVEX.DataAccess;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Unity;
using Microsoft.VisualBasic.Devices;
using MathNet.Numerics.LinearAlgebra;

namespace ELREVEX.Model
{
	/// <summary>
	/// The cached grids (gradients, illumination, palette) are computed lazily and reused once set.
	/// Any change to RefinedData, the illumination angle or the intensity needs those members
	/// cleared before the next Render, or the old values are drawn.
	/// </summary>
	public class GeoImageModel : IGeoImageModel, INotifyPropertyChanged
	{
		public string ImageName { get; set; }
		/// <summary>
		/// -1 marks an image that has no storage row yet; Save creates a row when the id is
		/// negative and updates the row otherwise.
		/// </summary>
		public int ImageId { get; set; } = -1;

		public GeoImageType ImageType { get; set; }
		public AnalysisSeries Series { get; set; }
		/// <summary>
		/// Used only to publish GeoImageChangedEvent from NotifyImageChanged.
		/// </summary>
		protected IEventAggregator EventAggregator;

		public Unity.IUnityContainer Container { get; }
		public ISeriesController SeriesController { get; }
		/// <summary>
		/// Stays DateTime.MinValue until Load, ImportImage or DownloadImage sets it.
		/// </summary>
		public DateTime CreatedTime { get; set; } = DateTime.MinValue;

		private bool _isVisible = true;

		/// <summary>
		/// Scales start at 1.0 and Bounds, GeoTiff and SurfacePlotOptions start as empty objects,
		/// so Render can read SurfacePlotOptions flags before any load. Palette stays null until
		/// CreatePalette or Load sets it.
		/// </summary>
		public GeoImageModel(IEventAggregator eventAggregator, IUnityContainer container, ISeriesController seriesController)
		{
			Container = container;
			SeriesController = seriesController;
			EventAggregator = eventAggregator;
			Bounds = new GeoBounds();
			ScaleX = 1.0;
			ScaleY = 1.0;
			GeoTiff = new GeoTiff();
			SurfacePlotOptions = new SurfacePlotArgs();
		}


		public GeoMatrix SourceData { get; set; }

		/// <summary>
		/// Result after outliar removal
		/// </summary>
		public GeoMatrix RefinedData { get; set; }


		public GeoMatrix GradientX { get; set; }
		public GeoMatrix GradientY { get; set; }
		public GeoMatrix IlluminationData { get; set; }
		/// <summary>
		/// One float per RefinedData cell. A zero excludes the cell from palette ranges and masked
		/// rendering, so the mask must have the same row and column counts as RefinedData.
		/// </summary>
		public Matrix<float> Mask { get; set; }

		public ProjectionTypes ProjectionType { get; set; }
		/// <summary>
		/// Every projection other than Naive, UTM and Google included, counts as projected.
		/// </summary>
		public bool IsProjected => ProjectionType != ProjectionTypes.Naive;
		public List<AnalysisSeries> SeriesList { get; set; }
		public SurfacePlotArgs SurfacePlotOptions { get; set; }

		/// <summary>
		/// One instance serves two roles: the stateful reader behind ImportImage and the writer for
		/// the numbered debug TIFFs saved during rendering.
		/// </summary>
		protected GeoTiff GeoTiff;
		private const string GoogleMapUrl = "https://maps.googleapis.com/maps/api/staticmap";

		private const int GoogleScale = 2;
		/// <summary>
		/// Logical width and height of the requested static map; GoogleScale multiplies the
		/// returned pixels, not the area covered.
		/// </summary>
		private const int MapSize = 512;
		private bool _isSelected;
		private BitmapSource imageSource;
		private const double π = Math.PI;

		public bool IsSelected
		{
			get => _isSelected;
			// Selecting forces IsVisible on, and hiding forces IsSelected off. The two setters
			// cannot recurse into each other, because setting IsVisible to true never touches
			// IsSelected and setting IsSelected to false never touches IsVisible.
			set
			{
				_isSelected = value;
				if (IsSelected) // if selecting, make sure it is visible.
				{
					IsVisible = true;
				}
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		/// <summary>
		/// Image is hidden if not visible. Usable for field images.
		/// </summary>
		public bool IsVisible
		{
			get => _isVisible;
			set
			{
				_isVisible = value;
				if (!_isVisible) IsSelected = false;
				OnPropertyChanged(nameof(IsVisible));
			}

		}

		public BitmapSource ImageSource
		{
			get => imageSource;
			// Unlike IsSelected and IsVisible, assigning ImageSource raises no PropertyChanged
			// notification.
			set
			{
				imageSource = value;
			}
		}

		public virtual int ImageWidth { get; set; }
		public virtual int ImageHeight { get; set; }
		public GeoBounds Bounds { get; set; }
		public double ScaleX { get; set; }
		public double ScaleY { get; set; }
		public string SourceDataFileName { get; set; }

		/// <summary>
		/// Colors to use while creating an image.
		/// </summary>
		public Palette Palette { get; set; }

		/// <summary>
		/// Does nothing when shading is off, when there are no plot options, or when an
		/// illumination matrix already exists. The last case means a new angle is not picked up
		/// until IlluminationData is cleared.
		/// </summary>
		public void MaybeCreateIlluminationData(bool isIlluminated)
		{

			if (!isIlluminated || SurfacePlotOptions == null) return;
			if (IlluminationData?.Matrix != null) return;
			CreateIlluminationData(SurfacePlotOptions.IlluminationAngle);
			NormalizeIlluminationData();
		}

		/// <summary>
		/// When gradients are missing they are taken straight from RefinedData, without the taper
		/// that MaybeCreateXyGradients applies. Render calls MaybeCreateXyGradients first so that
		/// the tapered gradients are the ones used here.
		/// </summary>
		public void CreateIlluminationData(double angle)
		{
			if (RefinedData == null)
			{
				User.Tell("Cannot render " + ImageName + " image. It needs to be updated.");
				return;
			}
			if (GradientX == null || GradientY == null)
			{
				RefinedData.CalculateXYGradients(out var gradX, out var gradY);
				GradientX = gradX;
				GradientY = gradY;
			}
			IlluminationData = RefinedData.CreateIlluminationGeoMatrix(angle, GradientX, GradientY);
		}

		public void NormalizeIlluminationData()
		{
			// Population standard deviation, e.g. a squared-difference sum of 400 over 100 cells
			// gives σ = 2.
			var σ = Math.Sqrt(IlluminationData.SumOfDifferencesSquared / IlluminationData.Count);
			NormalizeIlluminationData(
				SurfacePlotOptions.IlluminationIntensity,
				IlluminationData.MeanZ,
				σ,
				IlluminationData.MaxZ,
				IlluminationData.MinZ);
		}

		/// <summary>
		/// Normalizes illumination Z values in the range of -1 to +1;
		/// </summary>
		/// <param name="intensity">0-1</param>
		public void NormalizeIlluminationData(double intensity, double meanZ, double σ, double maxZ, double minZ)
		{
			if (IlluminationData == null) return;
			// A constant grid would divide by zero in the tanh branch. Every cell is set to 0.5
			// instead.
			if (DoubleExtensions.VirtuallyEquals(maxZ, minZ) || σ == 0)
			{
				// if flat surface, just create no illumination effect.
				IlluminationData.Matrix.MapInplace(z => 0.5);
			}
			else
			{
				IlluminationData.Matrix.MapInplace(z => intensity * Math.Tanh((z - meanZ) / σ));
			}
		}

		/// <summary>
		/// A commonPalette lets several images share one color scale for this render only; it never
		/// replaces the image's own Palette, which is built the first time it is missing.
		/// </summary>
		public void Render(Palette commonPalette = null)
		{
			if (Palette == null)
			{
				Palette = CreatePalette();
			}
			var palette = commonPalette ?? Palette;
			// Gradients must exist before the illumination step, because CreateIlluminationData
			// only computes untapered gradients when none are present.
			MaybeCreateXyGradients(SurfacePlotOptions.IsIlluminated);		// needs to include outliars to get smooth gradients.
			MaybeCreateIlluminationData(SurfacePlotOptions.IsIlluminated);
			GeoTiff.SaveToDebugTiff("7-IlluminationData.tif", IlluminationData);

			var maskedData = RefinedData?.MergeMask(Mask);
			GeoTiff.SaveToDebugTiff("8-maskedData.tif", maskedData);
			SurfacePlot.Trace("maskedData", maskedData);

			// BmpFromGeoMtx, called just below, overwrites Bounds with a clone of
			// SurfacePlotOptions.GeoRegion, so the plot region is the value that remains after
			// Render.
			Bounds = maskedData.Region;
			var imageSource = SurfacePlotOptions.IsIlluminated 
				? RenderIlluminatedGeoMatrix(maskedData, palette) 
				: RenderGeoMatrix(maskedData, palette);
			ImageHeight = imageSource.PixelHeight;
			ImageWidth = imageSource.PixelWidth;
			ImageSource = imageSource;


		}

		/// <summary>
		/// The return test reads as "not illuminated, or both gradients already present", because
		/// &amp;&amp; binds tighter than ||. In the tapered branch, RefinedData is copied into a
		/// grid padded by taperMargin cells on each side. It is shifted so its minimum is zero,
		/// cosine-tapered toward the edges, differentiated, and then trimmed back to its original
		/// size. This keeps the edges from producing large false gradients.
		/// </summary>
		private void MaybeCreateXyGradients(bool isIlluminated)
		{
			var taperMargin = SurfacePlot.TaperMargin;	// width in pixels of taper.  case margin in this rectangle is same as previous gradient since it was calculated before taper.
			if (!isIlluminated || GradientX != null && GradientY != null) return;
			GeoMatrix gradX, gradY;
			if (SurfacePlotOptions.IsAnalyticSignalCalculated)
			{
				RefinedData.CalculateXYGradients(out gradX, out gradY);
			}
			else
			{
				// create a GM from Refined, expanded by the default taper margin.	again, taper margin was also used in the cubic convolution
				var expandedBounds = RefinedData.Region.GetExpanded(taperMargin * RefinedData.XStep);
				expandedBounds.Name = "Refined+taperMargin";
				var expandedGm = new GeoMatrix(expandedBounds, RefinedData.XStep);
				// The copy starts at (taperMargin, taperMargin), leaving a border of taperMargin
				// cells on every side for the taper to fill.
				expandedGm.Matrix.SetSubMatrix(	// this is already the leveled refined surface, start using the trimmed values
					taperMargin, taperMargin,
					RefinedData.Matrix - RefinedData.MinZ);  // elevate above zero so that taper looks better instead of cones
				GeoTiff.SaveToDebugTiff("5.3.0-pre-taperedRefined.tif", expandedGm);

				// taper the expanded, cub'conv'ed GM (currently is cub'conv stretched over to expanded size with Zs extrapolated in corners
				expandedGm.CosineTaper(taperMargin + 1);
				expandedGm.CalculateStats();
				GeoTiff.SaveToDebugTiff("5.3.1-taperedRefined.tif", expandedGm);
				SurfacePlot.Trace("CosineTapered GM", expandedGm);

				// calculate gradients from this tapered GM then trim out the taper margin.
				expandedGm.CalculateXYGradients(out gradX, out gradY);

				GeoTiff.SaveToDebugTiff("5.4-taperedGradX.tif", gradX);
				gradX = TrimTaperMargin(RefinedData.Matrix.RowCount, RefinedData.Matrix.ColumnCount, gradX, taperMargin);
				GeoTiff.SaveToDebugTiff("5.6-trimmed.gradX.tif", gradX);
				GeoTiff.SaveToDebugTiff("5.4-taperedGradY.tif", gradY);
				gradY = TrimTaperMargin(RefinedData.Matrix.RowCount, RefinedData.Matrix.ColumnCount, gradY, taperMargin);
				GeoTiff.SaveToDebugTiff("5.6-trimmed.gradY.tif", gradY);
			}

			// Both branches leave fresh statistics on the gradients, which later min/max readers
			// rely on.
			gradX.CalculateStats();
			gradY.CalculateStats();
			GradientX = gradX;
			GradientY = gradY;
			SurfacePlot.Trace("gradX", gradX);
			SurfacePlot.Trace("gradY", gradY);
		}

		/// <param name="margin">The default taper margin, globally set in surface plot.</param>
		/// <exception cref="Exception"></exception>
		private static GeoMatrix TrimTaperMargin(int originalRowCount, int originalColCount, GeoMatrix gradGm,
			int margin)
		{
			var trimmedGm = new GeoMatrix(gradGm, gradGm.Matrix.SubMatrix(margin, originalRowCount, margin, originalColCount));
			if (!trimmedGm.XStep.VirtuallyEquals(trimmedGm.YStep)) throw new Exception("xstep != ystep, shading calculation will be off");
			trimmedGm.Region = trimmedGm.Region.GetExpanded(-margin * trimmedGm.XStep);
			trimmedGm.Region.Name = "GradGmTrimmed";
			return trimmedGm;


		}

		/// <summary>
		/// A duplicate of Render used for calls requested by the UI
		/// </summary>
		public void RenderIlluminationOnly(SurfacePlotArgs args, Palette palette)
		{

			if (args == null) return;
			// The UI's choices are merged into the stored options, so they are persisted by the
			// next Save.
			SurfacePlotOptions.MergeRenderOptions(args);
			SurfacePlotOptions.IsReplacement = false;
			if (GradientX == null || GradientY == null)
			{
				RefinedData.CalculateXYGradients(out var gradX, out var gradY);
				GradientX = gradX;
				GradientY = gradY;
			}

			var maskedData = RefinedData.MergeMask(Mask);
			var imageSource = !args.IsIlluminated
				? RenderGeoMatrix(maskedData, palette)
				: RenderIlluminatedGeoMatrix(maskedData, palette);

			ImageSource = imageSource;
			ImageHeight = imageSource.PixelHeight;
			ImageWidth = imageSource.PixelWidth;
		}

		/// <summary>
		/// Subscribers get the id, the type and this model itself, so they can act without a
		/// storage lookup.
		/// </summary>
		protected void NotifyImageChanged(DataAction action)
		{
			GeoImageChangedEventArgs changeArgs = new GeoImageChangedEventArgs
			{
				ImageId = ImageId,
				ImageType = ImageType,
				GeoImageModel = this,
				Action = action
			};
			EventAggregator.GetEvent<GeoImageChangedEvent>().Publish(changeArgs);
		}

		/// <summary>
		/// Removes the storage row only. The in-memory model keeps its id and data, and listeners
		/// hear about the deletion only when withNotification is true.
		/// </summary>
		public void Delete(bool withNotification = false)
		{
			GeoImageStorage.DeleteImage(ImageId);
			if (withNotification)
			{
				NotifyImageChanged(DataAction.Delete);
			}
		}

		/// <summary>
		/// The image is always stored as a GeoTIFF, with options and palette serialized to XML, or
		/// null when absent. The grid columns are written only when SourceData is present, so
		/// images without source grids keep their bitmap only.
		/// </summary>
		public virtual void Save()
		{
			var img = ToGeoTiffByteArray();

			if (ImageId < 0)
			{
				// Create returns the new row id. Storing it here makes later Saves take the Update
				// branch.
				ImageId = GeoImageStorage.Create(ImageType.Name, ImageName, Series, Bounds, ScaleX, ScaleY, img, ProjectionType, "tiff", SurfacePlotOptions?.ToXmlString(), Palette?.ToXmlString());
			}
			else
			{
				GeoImageStorage.Update(ImageId, ImageName, Series, img, Bounds, ScaleX, ScaleY, ProjectionType, "tiff", SurfacePlotOptions?.ToXmlString(), Palette?.ToXmlString());
			}

			if (SourceData != null)
				GeoImageStorage.UpdateSourceData(ImageId, SourceData, RefinedData, GradientX, GradientY, Mask);
		}

		public bool UpdateName(string imageName)
		{
			// The in-memory name changes even if the storage update reports failure.
			ImageName = imageName;
			return GeoImageStorage.Update(ImageId, imageName);
		}

		/// <summary>
		/// A width or height of 0 keeps the current size. Only the TIFF branch uses the new size:
		/// it divides the scale by the resize ratio. For example, 1000 px wide at ScaleX 10
		/// exported at 500 px gives ratio 0.5 and 20 m per pixel. JPEG, BMP and PNG encode
		/// ImageSource at its own size. An unknown format shows a message box and returns an empty
		/// array.
		/// </summary>
		public byte[] ToByteArray(GeoImageFormats format, int newWidth = 0, int newHeight = 0)
		{
			if (newWidth == 0) newWidth = ImageWidth;
			if (newHeight == 0) newHeight = ImageHeight;

			var xscaleDiff = (double)newWidth / ImageWidth;
			var yscaleDiff = (double)newHeight / ImageHeight;
			byte[] data;

			if (format == GeoImageFormats.jpg)
			{
				var encoder = new JpegBitmapEncoder() { QualityLevel = 90 };
				data = ToByteArray(encoder, ImageSource);
			}
			else if (format == GeoImageFormats.bmp)
			{
				var encoder = new BmpBitmapEncoder();
				data = ToByteArray(encoder, ImageSource);
			}
			else if (format == GeoImageFormats.png)
			{
				var encoder = new PngBitmapEncoder();
				data = ToByteArray(encoder, ImageSource);
			}
			else if (format == GeoImageFormats.tif)
			{
				data = ToGeoTiffByteArray(ProjectionType == ProjectionTypes.Utm, ImageSource, Bounds, ScaleX / xscaleDiff, ScaleY / yscaleDiff, newWidth, newHeight);
			}
			else if (format == GeoImageFormats.none)
			{
				data = [];
			}
			else
			{
				data = [];
				MessageBox.Show($"No support for selected image format: {format}");

			}

			return data;
		}

		/// <summary>
		/// A WPF encoder accepts only one Save call, so every caller passes a fresh encoder. Only
		/// the single frame built from imageSource is written.
		/// </summary>
		public static byte[] ToByteArray(BitmapEncoder encoder, BitmapSource imageSource)
		{
			byte[] data;
			using (var stream = new MemoryStream())
			{
				var frame = BitmapFrame.Create(imageSource);
				encoder.Frames.Add(frame);
				encoder.Save(stream);
				data = stream.ToArray();
			}

			return data;
		}

		public byte[] ToGeoTiffByteArray()
		{
			return ToGeoTiffByteArray(ProjectionType == ProjectionTypes.Utm, ImageSource, Bounds, ScaleX, ScaleY);
		}

		/// <summary>
		/// Returns null when there is no bitmap. Sizes default to the bitmap's own and are cast to
		/// ushort, so values above 65535 wrap. The metadata is UTM-based when isUtm is set and
		/// plain geo-referenced otherwise; in both cases it is built from bounds plus the given
		/// per-pixel scales.
		/// </summary>
		public static byte[] ToGeoTiffByteArray(bool isUtm, BitmapSource imageSource, GeoBounds bounds, double scaleX, double scaleY, int newWidth = 0, int newHeight = 0)
		{
			if (imageSource == null) return null;

			if (newWidth == 0) newWidth = imageSource.PixelWidth;
			if (newHeight == 0) newHeight = imageSource.PixelHeight;

			byte[] data;
			var geotiff = new GeoTiff
			{
				DXScale = scaleX,
				DYScale = scaleY,
				ImageWidth = (ushort)newWidth,
				ImageHeight = (ushort)newHeight
			};
			var meta = isUtm ? geotiff.CreateUtmBitmapMetadata(bounds) : geotiff.CreateGeoReferencedBitmapMetadata(bounds);
			var frame = BitmapFrame.Create(imageSource, null, meta, null);
			using (var stream = new MemoryStream())
			{
				var encoder = new TiffBitmapEncoder();
				encoder.Frames.Add(frame);
				encoder.Save(stream);
				data = stream.ToArray();
			}

			return data;
		}

		/// <summary>
		/// Load all data that is normally cached up to model creation.
		/// </summary>
		public IGeoImageModel LoadCachedData()
		{
			var dbContext = Container.Resolve<BOBDbContext>();
			var imageWithGrids = dbContext.GeoImage
				.Where(gi => gi.Id == ImageId)
				.Select(o => new
				{
					o.SourceData,
					o.SourceDataBin,
					o.RefinedData,
					o.RefinedDataBin,
					o.GradientX,
					o.GradientXBin,
					o.GradientY,
					o.GradientYBin,
					o.MaskBin
				}).FirstOrDefault();

			try
			{
				if (imageWithGrids != null)
				{

					SourceData = LoadGeoMatrix(imageWithGrids.SourceData, imageWithGrids.SourceDataBin);
					RefinedData = LoadGeoMatrix(imageWithGrids.RefinedData, imageWithGrids.RefinedDataBin);
					GradientX = LoadGeoMatrix(imageWithGrids.GradientX, imageWithGrids.GradientXBin);
					GradientY = LoadGeoMatrix(imageWithGrids.GradientY, imageWithGrids.GradientYBin);
					Mask = LoadMatrix(imageWithGrids.MaskBin);

				}
			}
			catch (Exception e)
			{
				// The exception is logged to the console and rethrown, so callers still see the
				// failure.
				Console.WriteLine(e);
				throw;
			}

			return this;
		}

		/// <summary>
		/// Load whole model.
		/// </summary>
		public IGeoImageModel Reload(bool includeSourceData = false)
		{
			var geoImage = GeoImageStorage.ReadGeoImage(ImageId);
			Load(geoImage, includeSourceData);
			return this;
		}

		/// <summary>
		/// Returns null for a missing row, empty image bytes, an unknown projection, too little
		/// free memory or an area over 1000 km in height or width. Some fields may already be
		/// overwritten when it returns early. Any exception is reported to the user and the method
		/// still returns this.
		/// </summary>
		public IGeoImageModel Load(GeoImage geoImage, bool includeSourceData = false)
		{
			try
			{
				if (geoImage == null) return null;

				if (geoImage?.ImageData?.Length == 0)
				{
					User.Tell($"No image data found for {geoImage?.ImageName}.");
					ImageSource = null;
					return null;
				}

				ImageId = geoImage.Id;
				ImageName = geoImage.ImageName;
				ImageType = GeoImageType.GetByName(geoImage.ImageType);
				Series = SeriesController.GetSeries(geoImage.SeriesId);
				CreatedTime = geoImage.Created;
				if (Enum.TryParse(geoImage.Projection, true, out ProjectionTypes projType))
				{
					ScaleX = geoImage.ScaleX;
					ScaleY = geoImage.ScaleY;
					ProjectionType = projType;
					Bounds = new GeoBounds(
						geoImage.North,
						geoImage.West,
						geoImage.South,
						geoImage.East
						);
					// A stored zone of 0 or null falls back to the zone computed from the
					// north-west corner.
					Bounds.UtmZone = geoImage.UtmZone is int zone && zone != 0 ? zone : Bounds.NorthWest.Zone;
				}
				else
				{
					User.Tell($"Image {ImageType} does not have a recognized projection type.");
					return null;
				}

				if (!HaveEnoughMemory(geoImage.ImageData.Length)) return null;

				// About 111 km per degree of latitude, so a 5° tall image (555 km) passes and a
				// 10° one (1110 km) is refused.
				var height = 111.0 * Bounds.Height;
				if (height > 1000)
				{
					User.Tell($"Image height too large to display.({height}km) \nMust be less than 1000km.");
					return null;
				}
				// East-west kilometers shrink with the cosine of latitude. At 60°N, cos = 0.5, so
				// a 20° wide image spans about 1113 km and is refused.
				var width = Math.Cos(Bounds.NorthWest.Latitude.DegToRad()) * 111.321 * Bounds.Width;
				if (width > 1000)
				{
					User.Tell($"Image wide too large to display.({width}km)\nMust be less than 1000km.");
					return null;
				}
				using (var s = new MemoryStream(geoImage.ImageData.ToArray()))
				{
					// Only the stored "tiff" encoding is decoded as TIFF; every other encoding is
					// decoded as PNG. OnLoad caching reads the whole stream now, so the bitmap
					// stays valid after the MemoryStream is disposed.
					var decoder = geoImage.Encoding == "tiff" ? (BitmapDecoder)new TiffBitmapDecoder(s, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad) : new PngBitmapDecoder(s, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
					ImageSource = decoder.Frames[0];
					ImageHeight = ImageSource.PixelHeight;
					ImageWidth = ImageSource.PixelWidth;
				}

				// Background images carry no plot options or palette, so those stay as they were.
				if (ImageType != GeoImageTypes.Background)
				{
					SurfacePlotOptions = SurfacePlotArgs.FromXml(geoImage.ExportOptions);
					if (SurfacePlotOptions != null)
					{
						SurfacePlotOptions.Series = SeriesController.GetSeries(SurfacePlotOptions.SeriesId);
						SeriesList = SeriesController.GetSeriesList(SurfacePlotOptions.SeriesIdList);
					}
					Palette = Palette.FromXml(geoImage.Palette);

				}

				// Negative stored scales are rebuilt from bounds and pixel size. The message then
				// shows the rebuilt values, not the stored ones.
				if (ScaleX < 0 || ScaleY < 0)
				{
					SetScaleFromDimensions();
					MessageBox.Show($"Image loaded, but scale was not valid ({ScaleX:F2},{ScaleY:F2}).\n Try reloading the image.", "Image load error");
				}
			}
			catch (Exception)
			{
				User.Tell("An error occurred loading a geo-referenced image from the database.", MessageTypes.Error);
			}

			return this;
		}

		/// <summary>
		/// Compares the byte count against free physical memory minus this process's private bytes.
		/// If that difference is negative, the cast to ulong turns it into a very large value, and
		/// the check passes.
		/// </summary>
		private static bool HaveEnoughMemory(int size)
		{
			var proc = Process.GetCurrentProcess();

			var memory = new ComputerInfo();

			if ((ulong)size > (ulong)((long)memory.AvailablePhysicalMemory - proc.PrivateMemorySize64))
			{
				MessageBox.Show($"Image too large to load ({size / 1024 / 1024}MB) Available({proc.PrivateMemorySize64 / 1024 / 1024}MB).\n Try a lower resolution and reload image", "Image load problem.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gives meters per pixel from the bounds. For example, a UTM extent 20000 m tall over 1000
		/// rows gives ScaleY 20. Projections other than UTM and Google leave the scales unchanged.
		/// </summary>
		protected virtual void SetScaleFromDimensions()
		{
			if (ProjectionType == ProjectionTypes.Utm)
			{
				ScaleY = Bounds.UtmHeight / ImageHeight;
				ScaleX = Bounds.UtmWidth / ImageWidth;
			}
			else if (ProjectionType == ProjectionTypes.Google)
			{
				SetGoogleScale();
			}

		}

		public virtual void Clear()
		{
			ImageSource = null;
		}

		/// <summary>
		/// On success the image becomes a new Background record. It is saved, so ImageId is
		/// assigned, and only then announced with DataAction.Add. A server error status returns
		/// without touching the model, and any exception is reported to the user instead of thrown.
		/// </summary>
		public void DownloadImage(GeoBounds geoBounds)
		{
			try
			{
				// One static map of MapSize logical pixels, centred on the bounds at the deepest zoom
				// that still holds them; GoogleScale multiplies the pixels, not the area shown.
				var center = geoBounds.CenterPoint();
				var zoom = GoogleProjection.CalcZoomLevel(geoBounds, MapSize);
				// The URL comes from the app setting when present, with the local address as the
				// fallback.
				var mapUrl = Utils.SafeGetAppSetting("GeoPlot.StaticMapUrl", "http://127.0.0.1/maps/api/staticmap");
				// Invariant culture keeps dots as decimal separators. For example, center 45.5,
				// −122.25 at zoom 10 gives
				// "?center=45.500000,-122.250000&zoom=10&size=512x512&scale=2".
				var url = string.Format(CultureInfo.InvariantCulture, "{0}?center={1:F6},{2:F6}&zoom={3}&size={4}x{4}&scale={5}",
					mapUrl, center.Latitude, center.Longitude, zoom, MapSize, GoogleScale);

				byte[] imageData;
				// The async HTTP calls are awaited synchronously, so the calling thread blocks
				// until the image arrives.
				using (var client = new HttpClient())
				using (var response = client.GetAsync(url).GetAwaiter().GetResult())
				{
					if (!response.IsSuccessStatusCode)
					{
						User.Tell($"The map server did not return an image ({(int)response.StatusCode} {response.ReasonPhrase}).", MessageTypes.Error);
						return;
					}
					imageData = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				}

				using (var s = new MemoryStream(imageData))
				{
					// BitmapDecoder.Create detects the format from the bytes. OnLoad decodes fully
					// before the stream is disposed.
					var decoder = BitmapDecoder.Create(s, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
					ImageSource = decoder.Frames[0];
				}

				ImageType = GeoImageTypes.Background;
				CreatedTime = DateTime.UtcNow;
				ProjectionType = ProjectionTypes.Google;
				ImageWidth = ImageSource.PixelWidth;
				ImageHeight = ImageSource.PixelHeight;
				// Bounds use the logical MapSize, while the scale below divides by the pixel size
				// of the image actually returned. So Bounds and ImageWidth must both be set before
				// SetGoogleScale runs.
				Bounds = GoogleProjection.GetGoogleBounds(center, zoom, MapSize, MapSize);
				SetGoogleScale();

				Save();
				NotifyImageChanged(DataAction.Add);
			}
			catch (Exception ex)
			{
				User.Tell($"An error occurred downloading the background image.\n  {ex.Message}", MessageTypes.Error);
			}
		}



		/// <summary>
		/// Meters per pixel along each axis. For example, a 20000 m wide area over 1024 px gives
		/// ScaleX ≈ 19.53.
		/// </summary>
		protected void SetGoogleScale()
		{
			ScaleX = GoogleProjection.WidthInMeters(Bounds) / ImageWidth;
			ScaleY = GoogleProjection.HeightInMeters(Bounds) / ImageHeight;
		}

		/// <summary>
		/// Populates a model object from the arguments.
		/// </summary>
		public bool ImportImage(ImportImageArgs args)
		{
			// Options that are not SurfacePlotArgs leave SurfacePlotOptions null after the cast.
			SurfacePlotOptions = args.Options as SurfacePlotArgs;
			return ImportImage(
				args.ImageType,
				args.FilePath,
				args.MaskColor,
				args.SourceDataFileName);
		}

		/// <summary>
		/// Loads data from a GeoTiff into a geo-referenced image model.
		/// </summary>
		public virtual bool ImportImage(
			GeoImageType imageType,
			string filePath,
			Color? maskColor = null,
			string sourceDataFileName = ""
		)
		{
			// Returns false when the GeoTIFF cannot be imported or when any step throws. Fields
			// set before the failure keep their new values, and nothing is saved.
			try
			{
				ImageType = imageType;
				CreatedTime = DateTime.UtcNow;
				SourceDataFileName = sourceDataFileName;

				if (!GeoTiff.Import(filePath))
					return false;

				ProjectionType = GeoTiff.ProjectionType;
				ImageWidth = GeoTiff.ImageWidth;
				ImageHeight = GeoTiff.ImageHeight;
				ImageSource = !maskColor.HasValue
					? GeoTiff.BitmapSource
					: GetMaskedBitmap(GeoTiff.BitmapSource, maskColor.Value);

				// Projected files carry UTM corners. The south-east corner is the top-left corner
				// plus pixel counts times the pixel size. For example, Left 500000, 1000 columns
				// and DXScale 2 give easting 502000.
				if (GeoTiff.Geomodel == GeoTiff.ModelTypes.Projected)
				{
					var northWest = new GeoPoint(GeoTiff.UtmZone, GeoTiff.IsUtmNorth, GeoTiff.Left, GeoTiff.Top);
					var southEast = new GeoPoint(GeoTiff.UtmZone, GeoTiff.IsUtmNorth, northWest.Easting + ImageWidth * GeoTiff.DXScale, northWest.Northing - ImageHeight * GeoTiff.DYScale);
					Bounds = new GeoBounds(northWest, southEast) { UtmZone = GeoTiff.UtmZone };
					ScaleX = GeoTiff.DXScale;
					ScaleY = GeoTiff.DYScale;
				}
				else
				{
					// Geographic files give degrees. For example, Top 45 with 1000 rows at 0.001°
					// per row gives South 44. The scales are then converted to meters per pixel
					// from the UTM size of those bounds.
					Bounds = new GeoBounds(
						GeoTiff.Top,
						GeoTiff.Left,
						GeoTiff.Top - ImageHeight * GeoTiff.DYScale,
						GeoTiff.Left + ImageWidth * GeoTiff.DXScale
						);
					ScaleY = Bounds.UtmHeight / ImageHeight;
					ScaleX = Bounds.UtmWidth / ImageWidth;
				}

				Save();

			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Transparency mask keys off the "white" color. 
		/// You can't use any other color after calling this.
		/// </summary>
		protected WriteableBitmap GetMaskedBitmap(BitmapSource bitmapSource, Color maskColor)
		{
			if (bitmapSource == null) return null;
			var bmp = new WriteableBitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, 96, 96, PixelFormats.Bgra32, null);
			var singlePixel = new byte[4];
			bmp.Lock();
			try
			{
				var newPixel = new byte[4];
				for (var y = 0; y < bmp.PixelHeight; y++)
				{
					for (var x = 0; x < bmp.PixelWidth; x++)
					{
						var sourcePixel = new Int32Rect(x, y, 1, 1);
						// One pixel is copied at a time into a 4-byte buffer, and its first three
						// bytes are read as B, G and R.
						bitmapSource.CopyPixels(sourcePixel, singlePixel, 4, 0);
						if (singlePixel[0] == 255 && singlePixel[1] == 255 && singlePixel[2] == 255)
						{
							newPixel[3] = 0;
						}
						else
						{
							newPixel[0] = singlePixel[0];
							newPixel[1] = singlePixel[1];
							newPixel[2] = singlePixel[2];
							newPixel[3] = 255;   // A
						}

						bmp.WritePixels(sourcePixel, newPixel, 4, 0);
					}
				}
			}
			finally
			{
				// Unlock and Freeze sit in finally, so the bitmap is released even if a copy
				// throws.
				bmp.Unlock();

				bmp.Freeze();
			}

			return bmp;
		}

		/// <summary>
		/// Field images always get a non-linear palette, and CustomSeries images follow the user's
		/// linear option; every other type is linear. Linear palettes span the masked min and max
		/// of RefinedData. Non-linear ones are filled from every included Z value in ascending
		/// order. Illumination intensity is 0 when shading is off.
		/// </summary>
		public Palette CreatePalette()
		{
			var intensity = SurfacePlotOptions.IsIlluminated ? SurfacePlotOptions.IlluminationIntensity : 0;
			var paletteDef = new PaletteDefinition
			{
				IsLinear = ImageType != GeoImageTypes.Field && (ImageType != GeoImageTypes.CustomSeries || SurfacePlotOptions.IsPaletteLinear),
				IsConstrained = SurfacePlotOptions.IsScaleConstrained,
				LowerLimit = SurfacePlotOptions.LowerLimit,
				UpperLimit = SurfacePlotOptions.UpperLimit,
				IlluminationAngle = SurfacePlotOptions.IlluminationAngle,
				IlluminationIntensity = intensity
			};
			Palette = new Palette(paletteDef);
			if (paletteDef.IsLinear)
			{
				// CalcMaskedMaxMin gives the minimum first, while FillLinearPalette takes the
				// maximum first.
				CalcMaskedMaxMin(out var minZ, out var maxZ);
				Palette.FillLinearPalette(maxZ, minZ);
			}
			else
			{
				var sortedZ = GetSortedZ();
				Palette.FillPaletteFromDoubles(sortedZ);
			}

			return Palette;

		}

		/// <summary>
		/// A cell counts only when it is finite and its mask value is non-zero.
		/// </summary>
		private bool IsIncludedInPalette(double z, float mask)
		{
			return !double.IsNaN(z) && !double.IsInfinity(z) && mask != 0.0;
		}


		/// <summary>
		/// Mask must be set and sized like RefinedData. If no cell qualifies, minZ stays
		/// double.MaxValue and maxZ stays double.MinValue.
		/// </summary>
		public void CalcMaskedMaxMin(out double minZ, out double maxZ)
		{
			minZ = double.MaxValue;
			maxZ = double.MinValue;

			for (var row = 0; row < RefinedData.RowCount; row++)
			{
				for (var col = 0; col < RefinedData.ColumnCount; col++)
				{
					var z = RefinedData.Matrix[row, col];
					if (IsIncludedInPalette(z, Mask[row, col]))
					{
						minZ = Math.Min(minZ, z);
						maxZ = Math.Max(maxZ, z);
					}
				}
			}
		}

		/// <summary>
		/// Returns null without RefinedData. Otherwise it returns the included values sorted
		/// ascending, with duplicates kept.
		/// </summary>
		public List<double> GetSortedZ()
		{
			var sortedZ = new List<double>();
			if (RefinedData == null) return null;

			for (var row = 0; row < RefinedData.RowCount; row++)
			{
				for (var col = 0; col < RefinedData.ColumnCount; col++)
				{
					var z = RefinedData.Matrix[row, col];
					if (IsIncludedInPalette(z, Mask[row, col]))
					{
						sortedZ.Add(z);
					}
				}
			}

			Logger.WriteLine("Sorting xyz values...", LogCategory.TraceSurfacePlot);
			sortedZ.Sort();
			return sortedZ;
		}


		/// <summary>
		/// Passes illuminationOnly, so every shaded pixel starts from mid gray and shows only the
		/// shading taken from IlluminationData.
		/// </summary>
		public BitmapSource RenderIlluminationOnly(GeoMatrix matrix, Palette palette = null, Matrix<double> illuminationMatrix = null)
		{
			return BmpFromGeoMtx(matrix, palette, IlluminationData.Matrix, true);
		}
		public BitmapSource RenderIlluminatedGeoMatrix(GeoMatrix matrix, Palette palette = null)
		{
			return BmpFromGeoMtx(matrix, palette, IlluminationData.Matrix);
		}


		public BitmapSource RenderGeoMatrix(GeoMatrix matrix, Palette palette = null)
		{
			return BmpFromGeoMtx(matrix, palette);
		}

		/// <summary>
		/// The grid is cut to SurfacePlotOptions.GeoRegion. On each side the number of cells
		/// dropped is the distance to the plot edge divided by the step, rounded and floored at 0,
		/// so a grid smaller than the region is never padded. Matrix rows are drawn bottom-up. If
		/// isDiscrete is true, a palette must be passed or Palette must be set. Bounds is replaced
		/// as a side effect.
		/// </summary>
		public WriteableBitmap BmpFromGeoMtx(GeoMatrix geoMatrix, Palette palette = null, Matrix<double> illuminationMatrix = null, bool illuminationOnly = false, bool isDiscrete = true)
		{
			var mtx = geoMatrix.Matrix;
			if (mtx == null) return null;
			var maxZ = geoMatrix.MaxZ;
			var minZ = geoMatrix.MinZ;
			palette = palette ?? Palette;

			byte r, g, b;

			// calc trim values, these assume orthogonal matrix.
			var leftTrim = -1.0 * (geoMatrix.Region.NorthWest.Easting - SurfacePlotOptions.GeoRegion.NorthWest.Easting);
			// For example, with XStep 10, grid west easting 1000 and plot west 1050, leftTrim is
			// 50 and 5 columns are dropped.
			var trimColumn = Math.Max(0, (int)Math.Round(leftTrim / geoMatrix.XStep, 0));
			var topTrim = geoMatrix.Region.NorthWest.TrueNorthing - SurfacePlotOptions.GeoRegion.NorthWest.TrueNorthing;
			var trimRow = Math.Max(0, (int)Math.Round(topTrim / geoMatrix.YStep, 0));

			var rightTrim = (geoMatrix.Region.SouthEast.Easting - SurfacePlotOptions.GeoRegion.SouthEast.Easting);
			var rightTrimColumn = Math.Max(0, (int)Math.Round(rightTrim / geoMatrix.XStep, 0));
			var bottomTrim = -1.0 * (geoMatrix.Region.SouthEast.TrueNorthing - SurfacePlotOptions.GeoRegion.SouthEast.TrueNorthing);
			var bottomTrimRow = Math.Max(0, (int)Math.Round(bottomTrim / geoMatrix.YStep, 0));

			// Clamped to 1 so the bitmap is never zero-sized. If everything is trimmed, the loops
			// draw nothing and the single pixel stays empty.
			var trimmedWidth = Math.Max(1, (mtx.ColumnCount - (trimColumn + rightTrimColumn)));
			var trimmedHeight = Math.Max(1, (mtx.RowCount - (trimRow + bottomTrimRow)));
			var trimmedBmp = new WriteableBitmap(trimmedWidth, trimmedHeight, 96, 96, PixelFormats.Bgra32, null);
			trimmedBmp.Lock();

			var newPixel = new byte[4];

			SurfacePlot.Trace("Rendered", geoMatrix.Region);
			SurfacePlot.Trace("Trimmed for plot", SurfacePlotOptions.GeoRegion);
			Bounds = SurfacePlotOptions.GeoRegion.Clone();

			var rawMatrixMaxRow = mtx.RowCount - bottomTrimRow - 1;
			var rawMatrixMaxCol = mtx.ColumnCount - rightTrimColumn - 1;

			var outerMatrixRowStart = trimRow;
			var outerMatrixColStart = trimColumn;

			var rawMatrixRowV = outerMatrixRowStart;
			// The first kept row goes to the last bitmap row (trimmedHeight − 1) and the last kept
			// row to bitmap row 0. With no trim and 100 rows, matrix row 0 lands at y = 99.
			var targetBmpRow = rawMatrixMaxRow - rawMatrixRowV;
			for (; rawMatrixRowV <= rawMatrixMaxRow; targetBmpRow--, rawMatrixRowV++)
			{
				var rawMatrixColV = outerMatrixColStart;
				var targetBmpCol = rawMatrixColV - outerMatrixColStart;
				for (; rawMatrixColV <= rawMatrixMaxCol; targetBmpCol++, rawMatrixColV++)
				{
					var z = mtx[rawMatrixRowV, rawMatrixColV];
					var pixel = new Int32Rect(targetBmpCol, targetBmpRow, 1, 1);
					// −∞ marks cells to hide and gives a fully transparent pixel. NaN gives an
					// opaque white pixel.
					if (double.IsNegativeInfinity(z))
					{
						newPixel[3] = 0;
					}
					else if (double.IsNaN(z))
					{
						newPixel[0] = 255;
						newPixel[1] = 255;
						newPixel[2] = 255;
						newPixel[3] = 255;
					}
					else
					{
						// A palette without color stops, or a non-discrete render, falls back to a
						// rainbow over the grid's own MinZ..MaxZ fraction.
						if (!isDiscrete || palette.ColorStops.Count < 1)
						{
							((z - minZ) / (maxZ - minZ)).ToRainbow(out r, out g, out b);
						}
						else
						{
							var zColor = palette.Z2Color(z); // return discrete color based on palette.
							r = zColor.R;
							g = zColor.G;
							b = zColor.B;
						}

						byte alpha = 255;
						// Cells outside the illumination grid are drawn without shading, so a
						// smaller illumination matrix leaves the right or lower cells unshaded.
						if (illuminationMatrix != null && rawMatrixRowV < illuminationMatrix.RowCount && rawMatrixColV < illuminationMatrix.ColumnCount)
						{
							var illum = illuminationMatrix[rawMatrixRowV, rawMatrixColV];
							if (illuminationOnly)
							{
								r = g = b = 0x80;	// mid gray
							}	
							IlluminateRgb(illum, ref r, ref g, ref b);
						}
						// Bgra32 stores blue first, so the color bytes are written in reverse
						// order.
						newPixel[0] = b;
						newPixel[1] = g;
						newPixel[2] = r;
						newPixel[3] = alpha; // A
					}

					trimmedBmp.WritePixels(pixel, newPixel, 4, 0);
				}
			}

			trimmedBmp.Unlock();
			trimmedBmp.Freeze();

			return trimmedBmp;
		}

		/// <summary>
		/// Negative values scale the color toward black, and positive values move it toward white
		/// by that fraction. For example, r = 200 becomes 150 at −0.25 and 213 at +0.25, since
		/// 55·0.25 + 200 = 213.75 and the cast truncates.
		/// </summary>
		private static void IlluminateRgb(double intensity, ref byte r, ref byte g, ref byte b)
		{
			// in the range of -0.5 to 0.5, flip to positive values;
			if (intensity < 0)
			{
				intensity = 1 + intensity; // Blend from input rgb color toward black
				r = (byte)(r * intensity);
				g = (byte)(g * intensity);
				b = (byte)(b * intensity);
			}
			else
			{
				// Blend from input rgb color toward white 
				r = (byte)((255 - r) * intensity + r);
				g = (byte)((255 - g) * intensity + g);
				b = (byte)((255 - b) * intensity + b);
			}

		}

		/// <summary>
		/// Creates or overwrites the file with the PNG-encoded bitmap.
		/// </summary>
		public void SaveBmpToPng(BitmapSource bmp, string filePath)
		{
			var bitmapData = ToByteArray(new PngBitmapEncoder(), bmp);
			using (var sw = new FileStream(filePath, FileMode.Create))
			{
				sw.Write(bitmapData, 0, bitmapData.Length);
			}
		}

		/// <summary>
		/// Copies references, not copies of the objects, so Bounds and SurfacePlotOptions are
		/// shared with img afterwards. The bitmap and the grids are not copied.
		/// </summary>
		public void CopyMetadata(IGeoImageModel img)
		{
			ImageWidth = img.ImageWidth;
			ImageHeight = img.ImageHeight;
			ImageType = img.ImageType;
			ImageId = img.ImageId;
			SurfacePlotOptions = img.SurfacePlotOptions;
			Bounds = img.Bounds;
			ProjectionType = img.ProjectionType;
			SourceDataFileName = img.SourceDataFileName;
			ScaleY = img.ScaleY;
			ScaleX = img.ScaleX;

		}

		/// <summary>
		/// Draws every cell with no masking. Each value is mapped to a fraction from 0 at minZ to
		/// 0.7 at maxZ before ToRgb, and matrix row 0 lands on the bottom bitmap row.
		/// </summary>
		public WriteableBitmap BmpFromMtx(Matrix<double> mtx, double maxZ, double minZ)
		{
			if (mtx == null) return null;
			var bmp = new WriteableBitmap(mtx.ColumnCount, mtx.RowCount, 96, 96, PixelFormats.Bgra32, null);

			bmp.Lock();
			var newPixel = new byte[4];
			for (var row = 0; row < mtx.RowCount; row++)
			{
				for (var col = 0; col < mtx.ColumnCount; col++)
				{
					var x = col;
					var y = mtx.RowCount - row - 1;
					var pixel = new Int32Rect(x, y, 1, 1);
					var z = mtx[row, col];
					((z - minZ) / (maxZ - minZ) * 0.7).ToRgb(out byte r, out byte g, out byte b);
					newPixel[0] = b;
					newPixel[1] = g;
					newPixel[2] = r;
					newPixel[3] = 255;
					bmp.WritePixels(pixel, newPixel, 4, 0);
				}
			}

			bmp.Unlock();
			bmp.Freeze();
			return bmp;
		}
		/// <summary>
		/// Render a masked bitmap based on Z.
		/// </summary>
		/// <param name="mtx">RefinedData</param>
		/// <param name="maskMtx">Masked data, includes outliar removal.</param>
		public WriteableBitmap MaskedBmpFromMtx(Matrix<double> mtx, Matrix<double> maskMtx, double maxZ, double minZ)
		{
			if (mtx == null) return null;
			var bmp = new WriteableBitmap(mtx.ColumnCount, mtx.RowCount, 96, 96, PixelFormats.Bgra32, null);
			bmp.Lock();
			var newPixel = new byte[4];
			for (var row = 0; row < mtx.RowCount; row++)
			{
				for (var col = 0; col < mtx.ColumnCount; col++)
				{
					var x = col;
					var y = mtx.RowCount - row - 1;
					var pixel = new Int32Rect(x, y, 1, 1);
					var z = mtx[row, col];
					byte r;
					if (maskMtx[row, col] == 0)
					{
						newPixel[0] = newPixel[2] = newPixel[1] = newPixel[3] = 0;
					}
					else
					{
						newPixel[3] = 255;
						((z - minZ) / (maxZ - minZ) * 0.7).ToRgb(out  r, out byte g, out byte b);
						newPixel[0] = b;
						newPixel[1] = g;
						newPixel[2] = r;
					}

					bmp.WritePixels(pixel, newPixel, 4, 0);
				}
			}

			bmp.Unlock();
			bmp.Freeze();
			return bmp;
		}
		#region Property Changed Events

		public event PropertyChangedEventHandler PropertyChanged;

		[Annotations.NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
		/// <summary>
		/// The JSON string supplies the GeoMatrix descriptor and the binary blob supplies Rows,
		/// Cols and the values. Math.NET's Dense builder reads that value array in column-major
		/// order. A null blob or any deserialization failure returns null, so a missing grid and a
		/// corrupt one look the same to the caller.
		/// </summary>
		private GeoMatrix LoadGeoMatrix(string json, byte[] binaryData)
		{
			if (binaryData == null) return null;

			try
			{
				var gm = JsonSerializer.Deserialize<GeoMatrix>(json);
				var mw = new BinaryData(binaryData).ToObjectFromJson<MatrixWrapper<double>>();
				var unpackedMatrix = Matrix<double>.Build.Dense(
					mw.Rows,
					mw.Cols,
					mw.Data);
				gm.Matrix = unpackedMatrix;
				return gm;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Builds the float mask the same way, from the binary blob alone, and returns null on a
		/// missing blob or any failure.
		/// </summary>
		private Matrix<float> LoadMatrix(byte[] binaryData)
		{
			if (binaryData == null) return null;
			try
			{
				var mw = new BinaryData(binaryData).ToObjectFromJson<MatrixWrapper<float>>();
				return Matrix<float>.Build.Dense(
					mw.Rows,
					mw.Cols,
					mw.Data);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}

}
