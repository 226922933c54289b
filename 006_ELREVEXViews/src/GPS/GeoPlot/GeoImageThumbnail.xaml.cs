/*
 * Provides the thumbnail card for one geo image (a background image or a plot), together with its
 * right-click actions: select, delete, rename, save, regenerate, show info and export grid data.
 * The constructor keeps the image model and the presentation model that the handlers act on, and
 * makes the control its own DataContext so that the markup binds to its properties. Most actions
 * pass the image model to shared view commands; deletion goes through the presentation model's
 * image collection. Export runs the survey export command on a worker thread while a modal
 * progress dialog stays open.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELREVEX.Views.GPS.GeoPlot {
    /// <summary>
    /// Interaction logic for GeoImageThumbnail.xaml
    /// </summary>
    public partial class GeoImageThumbnail : UserControl {

        #region DEPENDENCY PROPERTIES

        #region IsSelected

        /// <summary>
        /// Drives the selection highlight: a 2 px LawnGreen border when true and a 1 px
        /// LightSteelBlue border when false. The default is false, so the callback first runs on
        /// the first change to true.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(GeoImageThumbnail),
            new FrameworkPropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GeoImageThumbnail ctrl = (GeoImageThumbnail)d;
            ctrl.OnIsSelectedChanged((bool)e.OldValue, ctrl.IsSelected);
        }

        /// <summary>
        /// Touches ThumbnailBorder, which exists only after InitializeComponent has run in the
        /// constructor.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool oldIsSelected, bool newIsSelected) {
            if (newIsSelected) {
                ThumbnailBorder.BorderBrush = Brushes.LawnGreen;
                ThumbnailBorder.BorderThickness = new Thickness(2, 2, 2, 2);
            } else {
                ThumbnailBorder.BorderBrush = Brushes.LightSteelBlue;
                ThumbnailBorder.BorderThickness = new Thickness(1, 1, 1, 1);
            }
        }

        #endregion

        #region ImageToolTip

        public static readonly DependencyProperty ImageToolTipProperty =
            DependencyProperty.Register(nameof(ImageToolTip), typeof(string), typeof(GeoImageThumbnail),
                new PropertyMetadata(null));

        public string ImageToolTip {
            get => (string)GetValue(ImageToolTipProperty);
            set => SetValue(ImageToolTipProperty, value);
        }

        #endregion

        #endregion

        #region PROPERTIES

        /// <summary>
        /// The image this card stands for. Every handler reads its ImageType, ImageId or ImageName.
        /// </summary>
        public IGeoImageModel GeoImageModel { get; set; }
        public IGeoImagePresentationModel Model { get; }

        #endregion

        public GeoImageThumbnail(IGeoImageModel geoImageModel, IGeoImagePresentationModel model) {
            GeoImageModel = geoImageModel;
            Model = model;

            // An unnamed image gets a tooltip made from its DeCamelCap'd type name, " #" and its
            // id. Setting the dependency property before InitializeComponent is allowed, because
            // the value is stored on the control itself.
            if (!string.IsNullOrEmpty(geoImageModel.ImageName)) {
                ImageToolTip = geoImageModel.ImageName;
            } else {
                ImageToolTip = geoImageModel.ImageType.Name.DeCamelCap(false) + " #" + geoImageModel.ImageId;
            }

            Loaded += GeoImageThumbnail_Loaded;

            InitializeComponent();

            // Markup bindings such as ImageToolTip and IsSelected resolve against this control
            // rather than against either model.
            DataContext = this;
        }

        /// <summary>
        /// Background images drop two context menu entries. The handler only does this when the
        /// menu has more than four items, so the indices below still exist.
        /// </summary>
        private void GeoImageThumbnail_Loaded(object sender, RoutedEventArgs e) {
            if (GeoImageModel.ImageType == GeoImageTypes.Background) {
                if (rootGrid?.ContextMenu?.Items.Count > 4) {
                    // Index 3 is removed before index 1 so that the earlier removal doesn't shift
                    // the later target; in the reverse order the second removal would hit a
                    // different item.
                    rootGrid.ContextMenu.Items.RemoveAt(3);
                    rootGrid.ContextMenu.Items.RemoveAt(1);
                }
            }
        }

        #region EVENTS

        /// <summary>
        /// A left button release anywhere on the border selects this image through the shared
        /// command.
        /// </summary>
        private void ThumbnailBorder_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            SelectGeoImageCommand.Execute(GeoImageModel);
        }

        /// <summary>
        /// The confirmation wording depends on whether the image is a background. Only a Yes answer
        /// deletes the image, by its id.
        /// </summary>
        private void DeleteMenuItem_OnClick(object sender, RoutedEventArgs e) {
            string msg = GeoImageModel.ImageType == GeoImageTypes.Background ? "Delete this background image?" : "Delete this plot?";
            if (MessageBox.Show(msg, "Confirm deletion", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                Model.MultiGeoImageModel.Delete(GeoImageModel.ImageId);
            }
        }

        private void ExportToFileMenuItem_OnClick(object sender, RoutedEventArgs e) {
            ExportGridData();
        }

        private void SaveToFileMenuItem_OnClick(object sender, RoutedEventArgs e) {
            SaveImageToFileCommand.Execute(GeoImageModel);
        }
        /// <summary>
        /// Background images can't be regenerated. Other images need stored SurfacePlotOptions with
        /// a SelectedRegion, because that is what the regenerate command works from.
        /// </summary>
        private void RegenerateMenuItem_OnClick(object sender, RoutedEventArgs e) {

            if (GeoImageModel.ImageType == GeoImageTypes.Background) {

                MessageBox.Show("Cannot update background images");

            } else {

                if (GeoImageModel.SurfacePlotOptions?.SelectedRegion == null) {

                    MessageBox.Show("Cannot regenerate image created with previous versions.\nTry making a new plot in the same area.");

                } else {

                    RegenerateSurfacePlot.Execute(GeoImageModel);

                }
            }





        }

        public void ExportGridData() {

            string defaultExportPath = AppPath.SurveyExportFolder;

            // The suggested file name falls back to the type name directly followed by the id,
            // with no separator, when the image has no name.
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog {
                Title = "File Location",
                Filter = @"ASEG format(*.gxf)|*.gxf|XYZ(*.csv)|*.csv|All Files (*.*)|*.*",
                InitialDirectory = defaultExportPath,
                FileName = string.IsNullOrEmpty(GeoImageModel.ImageName) ? GeoImageModel.ImageType.Name + GeoImageModel.ImageId : GeoImageModel.ImageName,
                OverwritePrompt = true
            };

            // Only Cancel stops the export here; any other dialog result goes on to export to the
            // chosen file.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) {
                return;
            }

            ProgressReporterDialog dialog = new ProgressReporterDialog { Title = "Exporting grid data" };

            GeoImageExportArgs  args = new GeoImageExportArgs {
                FilePath = saveFileDialog.FileName,
                ImageId = GeoImageModel.ImageId,
                Progress = dialog.Progress,
                CancellationToken = dialog.CancellationTokenSource.Token
            };

            // The export runs on the thread pool and reports through the dialog's Progress and
            // CancellationToken. The UI thread meanwhile blocks in the modal ShowDialog below,
            // which also lets the user cancel.
            System.Threading.Tasks.Task.Run(() => SurveyCommands.ExportSurfacePlotDataOutput.Execute(args));

            // A false result is reported as cancelled. True or null is reported as done.
            if (dialog.ShowDialog() == false) {
                User.Tell("Export was cancelled.", Infrastructure.Events.Errors.MessageTypes.Information, false);
            } else {
                User.Tell("Export is done.", Infrastructure.Events.Errors.MessageTypes.Information, false);
            }
        }


        private void ShowInfoMenuItem_OnClick(object sender, RoutedEventArgs e) {
            ImageInfoView view = new ImageInfoView(GeoImageModel, Model) {
            };
            view.Show();
        }

        private void RenameMenuItem_OnClick(object sender, RoutedEventArgs e) {
            // The tooltip and the model are only changed when the dialog says the user confirmed a
            // new name.
            bool updated = RenameDialogBox.Show(GeoImageModel.ImageName, out string newName);
            if (updated) { 
                ImageToolTip = newName;
                GeoImageModel.UpdateName(newName); 
            }
        }

        #endregion
    }
}
