/*
 * Edits a marker group's name and color in a WPF window, and saves, adds or deletes the group
 * through the IMarkerGroup that the Unity container resolves. Assigning MarkerGroupVO chooses add
 * or edit mode from the ID, then fills the name box and the color preview. The preview rectangle's
 * fill holds the color state: preset swatches, the three sliders and the three RGB text boxes each
 * rewrite it, and UpdateSliders reads it back. Save rebuilds the color from the text boxes, copies
 * the name and color into the VO, and closes the window.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Unity;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.VO;
using Model = ELREVEX.Model;

namespace ELREVEX.Views.Dialogs
{
    public partial class ChangeMarkerGroupDialog : Window //ChangeMarkerGroupDialog.xaml
    {
        #region Fields

        Model.IMarker Marker;
        private MarkerGroupVO _markerGroupVO;
        private DialogMode _mode;

        //This is added to set initial brush state for random selection
        private Brush[] PresetBrushes = new Brush[]
        {
            Brushes.DarkRed,
            Brushes.Red,
            Brushes.Green,
            Brushes.Blue,
            Brushes.Orange,
            Brushes.Yellow,
            Brushes.LawnGreen,
            Brushes.HotPink,
            Brushes.Magenta,
            Brushes.Black,
            Brushes.Tan,
            Brushes.Cyan,
            Brushes.DarkOliveGreen,
            Brushes.Gold,
            Brushes.Gray,
            Brushes.Lavender,
            Brushes.Pink,
            Brushes.Olive,
        };

        #endregion

        #region Private Fields

        private DateTime _selectedTime = DateTime.UtcNow;

        private IUnityContainer Container { get; set; }

        #endregion

        #region Properties

        public Model.IMarkerGroup MarkerGroup { get; set; }

        private DialogMode Mode
        {
            get => _mode;
        }

        /// <summary>
        /// Set this after construction, because the setter touches DeleteButton and other dialog
        /// controls. An ID of -1 selects add mode with Delete disabled; any other ID selects edit
        /// mode.
        /// </summary>
        public MarkerGroupVO MarkerGroupVO
        {
            get => _markerGroupVO;
            set
            {
                _markerGroupVO = value;

                // If the marker group vo has the default id, mode is set to add

                if (_markerGroupVO.ID == -1)
                {
                    _mode = DialogMode.Add;
                    DeleteButton.IsEnabled = false;
                    Title = "Add Marker Set";
                }
                else
                {
                    _mode = DialogMode.Edit;
                    DeleteButton.IsEnabled = true;
                    Title = "Change Marker Set";
                }


                // This runs after _mode is assigned because UpdateColorRectangleFromVO reads Mode
                // to choose between a random preset and the stored group color.
                UpdateDialogFromVO(_markerGroupVO);
            }
        }

        public DataTable MarkerTable { get; set; }

        public DataTable MarkerGroupTable { get; set; }

        #endregion

        #region Public Members

        #region ChangeMarkerGroupDialog()
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="container"></param>
        public ChangeMarkerGroupDialog(IUnityContainer container) : base()
        {
            // Creates the XAML controls, which the slider wiring below and the MarkerGroupVO
            // setter both need.
            InitializeComponent();

            Container = container;

            // Both model objects come from the container; MarkerGroup is the one that the Save and
            // Delete handlers call.
            Marker = container.Resolve<Model.IMarker>();
            MarkerGroup = container.Resolve<Model.IMarkerGroup>();

            // All three sliders share one handler, which rebuilds the preview color from the
            // current values of all three.
            RedSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
            GreenSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
            BlueSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
        }

        #endregion

        #endregion

        #region Private Members

        #region UpdateDialogFromVO

        /// <summary>
        /// Focuses the name box, shows the VO's name, then sets the preview color and the sliders
        /// according to the current mode.
        /// </summary>
        private void UpdateDialogFromVO(MarkerGroupVO markerGroupVO)
        {
            MarkerGroupNameTextBox.Focus();
            MarkerGroupNameTextBox.Text = markerGroupVO.Name;
            UpdateColorRectangleFromVO(markerGroupVO);
        }

        #endregion

        #region Cancelbutton_Click

        private void Cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        #endregion

        #region DeleteButton_Click

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the user confirms. In edit mode the group is deleted through
            // the model. In add mode nothing is stored yet, so the dialog is only reset. In both
            // cases the window then closes.
            var userSelection = ModalMessageBox.Ask("Are you sure you want to delete all the markers in this set?", "Delete Marker Set");
            if (userSelection == ModalMessageBox.Ok)
            {
                if (Mode == DialogMode.Edit)
                {
                    MarkerGroup.DeleteMarkerGroup(MarkerGroupVO);
                }
                else
                {
                    ResetDialog();
                }
                Finish();
            }
        }

        private void ResetDialog()
        {
            // Shows a fresh MarkerGroupVO without changing the mode, so an add-mode dialog gets a
            // new random preset color.
            UpdateDialogFromVO(new MarkerGroupVO());
        }

        #endregion

        #region SaveButton_Click

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty name is refused, so a name made of spaces passes. On refusal
            // the dialog stays open with focus back on the name box.
            if (MarkerGroupNameTextBox.Text == string.Empty)
            {
                MessageBox.Show("Please enter a name for the Marker set", "Marker Set Error", MessageBoxButton.OK, MessageBoxImage.Information);
                MarkerGroupNameTextBox.Focus();
                return;
            }

            // The saved color is rebuilt from the three RGB text boxes, not from the sliders. If
            // rebuilding fails, a warning is shown and the window stays open.
            if (updateColorRectangleFromDialog())
            {
                if (LoadVOFromDialog(MarkerGroupVO))
                {
                    // Edit mode updates the existing group and add mode creates one; in both cases
                    // the same VO carries the new name and color.
                    if (Mode == DialogMode.Edit)
                    {
                        MarkerGroup.EditMarkerGroup(MarkerGroupVO);
                    }
                    else
                    {
                        MarkerGroup.AddMarkerGroup(MarkerGroupVO);
                    }
                }
            }
            else
            {
                MessageBox.Show("The specified color is not valid", "Save Marker Set", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Reached only after a save attempt; the early returns above keep the window open for
            // correction.
            Finish();
        }

        /// <summary>
        /// Copies the name and the preview rectangle's color into the VO, reading the fill as a
        /// SolidColorBrush, and always returns true.
        /// </summary>
        private bool LoadVOFromDialog(MarkerGroupVO markerGroupVO)
        {
            markerGroupVO.Name = MarkerGroupNameTextBox.Text;

            SolidColorBrush b = ColorRectangle.Fill as SolidColorBrush;
            markerGroupVO.Color = b.Color;

            return true;
        }

        #endregion

        #region Finish

        private void Finish()
        {
            this.Close();
        }

        #endregion

        #region ColorTextBox_GotFocus

        /// <summary>
        /// Selecting all text on focus lets a new channel value be typed straight over the old one.
        /// </summary>
        private void ColorTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        #endregion

        #region ColorTextBox_LostFocus

        private void ColorTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;

            box.SelectAll();

            try
            {
                // This only checks that the text is a whole number from 0 to 255 and discards the
                // result. The preview is rebuilt below either way, and a channel that fails counts
                // as 0.
                Convert.ToByte(box.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Error setting color. Enter a number between 0-255.");

                box.Background = new SolidColorBrush(Colors.Red);
            }

            (sender as TextBox).Background = new SolidColorBrush(Colors.White);

            updateColorRectangleFromDialog();
        }

        #endregion

        #region UpdateColorRectangleFromVO

        /// <summary>
        /// Add mode seeds a random preset color and edit mode shows the group's stored color; the
        /// sliders are then moved to match.
        /// </summary>
        private void UpdateColorRectangleFromVO(MarkerGroupVO group)
        {
            if (Mode == DialogMode.Add)
            {
                //randomize color
                this.ColorRectangle.Fill = GetRandomBrush();
            }
            else
            {
                ColorRectangle.Fill = new SolidColorBrush(group.Color);
            }

            UpdateSliders();
        }

        #endregion

        #region GetRandomBrush()
        /// <summary>
        /// Gets a random brush when the add marker button is clicked to
        /// seed an initial color for the marker.
        /// </summary>
        /// <returns>Random brush (color)</returns>
        private Brush GetRandomBrush()
        {
            // Next(0, Count) returns an index from 0 to Count - 1, so any of the 18 presets,
            // indexes 0 to 17, can be picked.
            var random = new Random();
            return PresetBrushes[random.Next(0, PresetBrushes.Count())];
        }
        #endregion

        #region updateColorRectangleFromDialog

        /// <summary>
        /// Returns true once the preview has been refilled from the three text boxes. Each channel
        /// that cannot be read as a byte becomes 0, so the texts 255, abc and 300 give pure red.
        /// </summary>
        private bool updateColorRectangleFromDialog()
        {
            try
            {
                byte r, g, b;

                r = TryConvertToByte(RedTextBox.Text);

                g = TryConvertToByte(GreenTextBox.Text);

                b = TryConvertToByte(BlueTextBox.Text);

                ColorRectangle.Fill = new SolidColorBrush(Color.FromRgb(r, g, b));

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region UpdateSliders

        private void UpdateSliders()
        {
            // The brush is captured before the sliders move. Each slider assignment fires
            // Slider_ValueChanged, which replaces the fill, but b still holds the original color,
            // so G and B are read correctly.
            SolidColorBrush b = ColorRectangle.Fill as SolidColorBrush;

            RedSlider.Value = b.Color.R;
            GreenSlider.Value = b.Color.G;
            BlueSlider.Value = b.Color.B;
        }

        #endregion

        #region TryConvertToByte

        /// <summary>
        /// Returns the byte value of decimal text from 0 to 255, and 0 for anything that fails to
        /// convert, such as letters or values above 255.
        /// </summary>
        private byte TryConvertToByte(string text)
        {
            try
            {
                return Convert.ToByte(text);
            }
            catch (Exception)
            {

            }

            return 0;
        }

        #endregion

        #region Rectangle_MouseLeftButtonUp

        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A sender that is not a Rectangle gives null, and SetColor then uses a new default
            // brush. This path does not move the sliders.
            Rectangle r = sender as Rectangle;

            SetColor(r);
        }

        #endregion

        #region SetColor

        /// <summary>
        /// Copies a swatch's solid color into the preview and the three text boxes. When the fill
        /// is not a SolidColorBrush, the text boxes are left as they are and the preview fill
        /// becomes null.
        /// </summary>
        private void SetColor(Rectangle r)
        {
            SolidColorBrush brush = new SolidColorBrush();

            if (r != null)
            {
                brush = r.Fill as SolidColorBrush;
            }


            if (brush != null)
            {
                RedTextBox.Text = brush.Color.R.ToString();
                GreenTextBox.Text = brush.Color.G.ToString();
                BlueTextBox.Text = brush.Color.B.ToString();
            }

            ColorRectangle.Fill = brush;
        }

        #endregion

        #region Slider_ValueChanged

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToByte rounds each double slider value to the nearest byte, so 127.6 becomes
            // 128; values outside 0 to 255 would throw. The text boxes are not changed here.
            Color newColor = Color.FromRgb(
                Convert.ToByte(RedSlider.Value),
                Convert.ToByte(GreenSlider.Value),
                Convert.ToByte(BlueSlider.Value));

            ColorRectangle.Fill = new SolidColorBrush(newColor);
        }

        #endregion

        #region WrapPanel_PreviewMouseLeftButtonUp

        private void WrapPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hit-testing at the click point finds the element under the mouse inside the panel.
            // Only a hit whose exact type is Rectangle sets the color, and the sliders are then
            // synced to it.
            WrapPanel w = sender as WrapPanel;

            IInputElement elementAtPosition = w.InputHitTest(e.GetPosition(w));

            if (elementAtPosition != null && elementAtPosition.GetType() == typeof(Rectangle))
            {
                Rectangle r = elementAtPosition as Rectangle;

                SetColor(r);
                UpdateSliders();
            }
        }

        #endregion
        #endregion

    }
}
