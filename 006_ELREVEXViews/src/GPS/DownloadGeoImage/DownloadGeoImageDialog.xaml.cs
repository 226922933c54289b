/*
 * Lets the user pick a rectangular region by north, west, south and east edges, then either
 * request a background image download for it or import a background TIFF file from disk. The four
 * edges are WPF dependency properties, and the dialog is its own DataContext so they can be bound.
 * The edges are seeded from the survey's bounds at construction and can later be replaced from the
 * guide line's bounds or through the Bounds property. Each edge change passes through a static
 * callback into a virtual per-edge hook. The download and the import are handed to shared
 * SurveyCommands rather than done here.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;
using Prism.Commands;
using Unity.Resolution;

namespace ELREVEX.Views.GPS.DownloadGeoImage
{
    /// <summary>
    /// Interaction logic for DownloadGeoImageDialog.xaml
    /// </summary>
    public partial class DownloadGeoImageDialog : Window, IDownloadGeoImageDialog
    {
        /// <summary>
        /// Each edge defaults to 0.0, and its change callback forwards the change to an instance
        /// hook of the same name.
        /// </summary>
        public static readonly DependencyProperty NorthProperty =
 DependencyProperty.Register("North", typeof(double), typeof(DownloadGeoImageDialog), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnNorthChanged));

        public static readonly DependencyProperty WestProperty =
DependencyProperty.Register("West", typeof(double), typeof(DownloadGeoImageDialog), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnWestChanged));

        public static readonly DependencyProperty SouthProperty =
DependencyProperty.Register("South", typeof(double), typeof(DownloadGeoImageDialog), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnSouthChanged));

        public static readonly DependencyProperty EastProperty =
DependencyProperty.Register("East", typeof(double), typeof(DownloadGeoImageDialog), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnEastChanged));

        private ISurvey Survey;
        private GeoBounds bounds;

        public DownloadGeoImageDialog(ISurvey survey, IGuideLine guideLine)
        {
            GuideLine = guideLine;
            Survey = survey;
            // Invalid survey bounds leave all four edges at their 0.0 defaults, because SetFields
            // returns without writing anything.
            SetFields(survey.GetSurveyBounds());
            InitializeComponent();
            // Values written before InitializeComponent stay in the dependency properties, so the
            // bindings show them once this DataContext is assigned.
            DataContext = this;

        }

        public IGuideLine GuideLine { get; set; }

        private void GetBoundsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var bounds = GuideLine.Bounds;
            // Unlike SetFields, this path reports invalid bounds to the user rather than ignoring
            // them.
            if (!bounds.IsValid())
            {
                User.Tell("No region is defined for this Survey.");
                return;
            }
            SetFields(bounds);
        }

        private void SetFields(GeoBounds bounds)
        {
            // Bounds are applied only as a whole, so a partly valid region never overwrites the
            // current edges.
            if (!bounds.IsValid())
            {
                return;
            }
            North = bounds.North;
            South = bounds.South;
            West = bounds.West;
            East = bounds.East;
        }

        public double North
        {
            get { return (double)GetValue(NorthProperty); }
            set { SetValue(NorthProperty, value); }
        }

        /// <summary>
        /// A static callback is required by FrameworkPropertyMetadata, so it casts the sender back
        /// to the dialog and calls the virtual hook, which a subclass can override.
        /// </summary>
        private static void OnNorthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myClass = (DownloadGeoImageDialog)d;
            var oldValue = (double)e.OldValue;
            var newValue = myClass.North;
            myClass.OnNorthChanged(oldValue, newValue);
        }

        protected virtual void OnNorthChanged(double oldNorth, double newNorth)
        {
            // Custom implementation when the property changes
        }

        public double West
        {
            get { return (double)GetValue(WestProperty); }
            set { SetValue(WestProperty, value); }
        }


        private static void OnWestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myClass = (DownloadGeoImageDialog)d;
            var oldValue = (double)e.OldValue;
            var newValue = myClass.West;
            myClass.OnWestChanged(oldValue, newValue);
        }

        protected virtual void OnWestChanged(double oldWest, double newWest)
        {
            // Custom implementation when the property changes
        }

        public double South
        {
            get { return (double)GetValue(SouthProperty); }
            set { SetValue(SouthProperty, value); }
        }

        private static void OnSouthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myClass = (DownloadGeoImageDialog)d;
            var oldValue = (double)e.OldValue;
            var newValue = myClass.South;
            myClass.OnSouthChanged(oldValue, newValue);
        }

        protected virtual void OnSouthChanged(double oldSouth, double newSouth)
        {
            // Custom implementation when the property changes
        }

        public double East
        {
            get { return (double)GetValue(EastProperty); }
            set { SetValue(EastProperty, value); }
        }

        private static void OnEastChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myClass = (DownloadGeoImageDialog)d;
            var oldValue = (double)e.OldValue;
            var newValue = myClass.East;
            myClass.OnEastChanged(oldValue, newValue);
        }

        protected virtual void OnEastChanged(double oldEast, double newEast)
        {
            // Custom implementation when the property changes
        }

        private void DownloadButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The bounds are rebuilt from the edge values the user edited, not taken from the
            // stored Bounds object, which those edits do not update.
            var bounds = new GeoBounds(North, West, South, East);
            if (!bounds.IsValid())
            {
                User.Tell(bounds.ErrorString());
                return;
            }
            // For example, a region with a UtmWidth of 1.5 is rejected even though it passed
            // IsValid.
            if (bounds.UtmHeight < 2 || bounds.UtmWidth < 2)
            {
                User.Tell("Area selected is too small.");
                return;
            }
            // The command runs synchronously, so the wait cursor covers the download and the
            // dialog closes only after it returns.
            Cursor = Cursors.Wait;
            SurveyCommands.DownloadBackgroundImageCommand.Execute(bounds);
            Cursor = Cursors.Arrow;
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public GeoBounds Bounds
        {
            get
            {
                return this.bounds;
            }
            set
            {
                // A null value is stored but leaves the current edges unchanged.
                this.bounds = value;
                if (this.bounds != null)
                {
                    this.North = this.bounds.North;
                    this.South = this.bounds.South;
                    this.East = this.bounds.East;
                    this.West = this.bounds.West;
                }
            }
        }

        private void GetFileButton_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ImportButton_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty path means the file picker was cancelled, and nothing is imported.
            string file = GetFileName();
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            // The file is imported as a background image with no mask colour, and it does not
            // replace an existing image.
            var importImageArgs = new ImportImageArgs()
            {
                ImageType = GeoImageTypes.Background,
                FilePath = file,
                MaskColor = null,
                IsReplacement = false
            };

            // Unlike a download, an import leaves the dialog open.
            SurveyCommands.ImportImageCommand.Execute(importImageArgs);
        }

        static string GetFileName()
        {
            // CheckFileExists makes the picker accept only existing files, and the TIFF filter is
            // selected first.
            var openFileDialog = new OpenFileDialog

            {
                Title = "TIFF File Location",
                Filter = "TIFF Image Files (*.tif)|*.tif|All Files (*.*)|*.*",
                CheckFileExists = true
            };

            // ShowDialog returns a nullable bool, so comparing it with true treats both false and
            // null as a cancel.
            if (openFileDialog.ShowDialog() == true)
                return openFileDialog.FileName;

            return "";

        }
    }
}
