using Unity;
using ELREVEX.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.ExportMap;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Renders the geo plot off-screen at a requested size, optionally adds GeoTIFF georeferencing,
    /// writes the file, and restores the on-screen plot.
    /// </summary>
    public class GeoPlotToFileController
    {
        #region Constructors & Destructors
        protected internal const int DipPerInch = 96;

        public IUnityContainer Container { get; }

        public IGeoPlotPresentationModel Model { get; set; }

        public GeoPlotToFileController(IUnityContainer container)
        {
            Container = container;
            Model = container.Resolve<IGeoPlotPresentationModel>();
        }
        #endregion

        public void ExportMap(ExportMapArgs args, GeoBounds bounds, Size originalSize)
        {
            // The output format is chosen only from the file extension of the selected path.
            var ext = Path.GetExtension(args.SelectedPath);
            args.ImageFormat = GeoImageFormat.FromExtension(ext);
            double newScale;
            var bitmap = DrawGeoPlotToBitmap(args, originalSize, bounds, out newScale);
            if (bitmap == null)
                return;
            var bitmapFrame = CreateBitmapFrame(bitmap, args, bounds);
            // encode and save the file
            SaveToFile(bitmapFrame, args.SelectedPath, args.ImageFormat);
            User.Tell("Map exported", MessageTypes.Confirmation);
        }

        public BitmapSource DrawGeoPlotToBitmap(ExportMapArgs args, Size oldSize, GeoBounds bounds, out double newScale)
        {
            // dip (pixel) scale that optimally fits geographic bounds of current view
            Size size = new Size((args.PixelWidth / (args.FontScale/100.0)), (args.PixelHeight / (args.FontScale / 100.0)));

            // Scale in UTM metres per dip that fits the whole bounds width into the export layout.
            // For example, 5000 m across 1000 dips gives 5 m per dip.
            newScale = bounds.UtmWidth / size.Width;
            // Keep the on-screen origin and scale so the view can be put back exactly after
            // export.
            var origOrigin = Model.Projection.Origin;
            var origScale = Model.Projection.Scale;
            var region = Model.View.PlotRegion;
            // Remove main plot from current parent
            Model.View.PlotRegionParent.Children.Remove(region);
            // Now define new parent of specified size
            Canvas parent = new Canvas() {
                Width = size.Width,
                Height = size.Height,
                DataContext = Model
            };
            parent.Measure(size);
            parent.Arrange(new Rect(size));
            // size current plot to desired image dimensions
            region.Width = size.Width;
            region.Height = size.Height;
            parent.Children.Add(region);
            Model.View.SetExportStyle();
            
            parent.Measure(size);
            parent.Arrange(new Rect(size));            
            // redraw things to fit in new size
            var origMinScale = Model.Projection.MinScale;
            var origMaxScale = Model.Projection.MaxScale;
            // Widen the limits so the export scale is accepted as set, whatever the on-screen zoom
            // range. The original limits are restored after rendering.
            Model.Projection.MinScale = 1e-11;
            Model.Projection.MaxScale = 1e+13;
            Model.Projection.Scale = newScale;
            // Re-layout the detached canvas after the scale change so the layers are drawn against
            // the new size before rendering.
            parent.InvalidateArrange();
            parent.InvalidateMeasure();
            parent.InvalidateVisual();
            parent.UpdateLayout();
            parent.Measure(size);
            parent.Arrange(new Rect(size));
            Model.View.DrawAllLayers();
            parent.InvalidateArrange();
            parent.InvalidateMeasure();
            parent.InvalidateVisual();
            parent.UpdateLayout();
            // Make sure everything is measured and arranged
            parent.Measure(size);
            parent.Arrange(new Rect(size));
            // create bitmap with dpi info to match dimensions
            RenderTargetBitmap newBitmap;
            // protect against image size being too big
            try {
                // Pixel dimensions come straight from the arguments, while the dpi only labels the
                // image's physical size.
                newBitmap = new RenderTargetBitmap((int) args.PixelWidth,
                                                   (int) args.PixelHeight,
                                                   args.Dpi,
                                                   args.Dpi,
                                                   PixelFormats.Pbgra32);
            }
            catch (OutOfMemoryException) {
                User.Tell("Image too big to fit in memory. Try smaller dimensions.", MessageTypes.Warning);
                newBitmap = null;
            }
            // Now render to bitmap
            if (newBitmap != null)
                newBitmap.Render(parent);
            // Return scale and origin back to original
            Model.Projection.MinScale = origMinScale;
            Model.Projection.MaxScale = origMaxScale;
            Model.Projection.Scale = origScale;
            Model.Projection.Origin = origOrigin;
            // Now return the plot back to the main window using original values
            region.Width = double.NaN; // required to scale to parent control
            region.Height = double.NaN;
            parent.Children.Remove(region);
            Model.View.PlotRegionParent.Children.Add(region);
            // redraw things to restore back to original scale
            Model.View.SetNormalStyle();
            Model.View.PlotRegionParent.UpdateLayout();
            Model.View.DrawAllLayers();
            // okay, done, go back
            return newBitmap;
        }

        /// <summary>
        /// Primary purpose of this function is to attach world file information, if possible, for the image format.
        /// Currently, this only applies to a GeoTiff
        /// If world file information is available, this method must embed that information into the metadata
        /// of the image format.
        /// The saved file will include world file data that an external program can use to orient the image.
        /// </summary>
        private BitmapFrame CreateBitmapFrame(BitmapSource bitmap, ExportMapArgs args, GeoBounds geoBounds)
        {
            BitmapFrame result;
            // Ground size of one output pixel. For example, 5000 m across 2000 px gives 2.5 m per
            // pixel in both directions.
            double metersPerPixel = geoBounds.UtmWidth / args.PixelWidth;
            if (args.ImageFormat == GeoImageFormats.tif) {
                var tiff = new GeoTiff() {DXScale = metersPerPixel, DYScale = metersPerPixel,
                                          ImageWidth = (ushort)bitmap.PixelWidth,
                                          ImageHeight = (ushort)bitmap.PixelHeight};
                result = BitmapFrame.Create(bitmap, null, tiff.CreateUtmBitmapMetadata(geoBounds), null);
            }
            else {
                result = BitmapFrame.Create(bitmap);
            }
            return result;
        }

        public void SaveToFile(BitmapFrame bitmapFrame, string fileName, GeoImageFormats format)
        {
            try {
                BitmapEncoder encoder = GeoImageFormat.GetEncoder(format);
                // FileMode.Create overwrites any existing file at this path.
                using (FileStream stream = new FileStream(fileName, FileMode.Create)) {
                    encoder.Frames.Add(bitmapFrame);
                    encoder.Save(stream);
                }
            }
            catch (Exception exc) {
                User.Tell("Error occurred while writing bitmap to file.\n" + exc.Message, MessageTypes.Warning);
            }
        }

    }
}
