/*
 * A WPF control that shows one map image taken from an IGeoImageModel. Setting Model makes the
 * model the DataContext, copies its image into Source (which the inner image element displays),
 * sizes the control to the bitmap's pixels and binds IsSelected two-way to the model, shown as a
 * green border. SetScale reads both Model and Source, so it needs a non-null Model first. Clear
 * goes through the null branch of Model to empty the control.
 */
using ELREVEX.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELREVEX.Views.GPS.GeoPlot
    {
    public partial class GeoImageControl : UserControl
    {
        public void Clear()
        {
            Model = null;
        }

        /// <summary>
        /// Creates or overwrites the file at filename, resolved against the current directory; null
        /// bytes write nothing.
        /// </summary>
        public void WriteToFile(byte[] imgBytes, string filename = "TestGeoImageView.jpg")
        {
            if (imgBytes == null)
                return;
            var file = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            file.Write(imgBytes, 0, imgBytes.Length);
            file.Close();
        }

        public double ScaleY { get; protected set; }
        public double ScaleX { get; protected set; }

        /// <summary>
        /// Example: Model.ScaleX 2 and projectedScale 4 give ScaleX 0.5, so an 800-pixel-wide
        /// bitmap gets Width 400. Zero is skipped, which keeps the previous scale and size rather
        /// than producing infinite or NaN values.
        /// </summary>
        public void SetScale(double projectedScale)
        {
            if (projectedScale == 0)
                return;
            ScaleX = Model.ScaleX / projectedScale;
            ScaleY = Model.ScaleY / projectedScale;
            Width = Source.PixelWidth * ScaleX;
            Height = Source.PixelHeight * ScaleY;
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(GeoImageControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    OnIsSelectedChanged));

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (GeoImageControl)d;
            var oldIsSelected = (bool)e.OldValue;
            var newIsSelected = target.IsSelected;
            target.OnIsSelectedChanged(oldIsSelected, newIsSelected);
        }

        protected virtual void OnIsSelectedChanged(bool oldIsSelected, bool newIsSelected)
        {
            // Transparent rather than no brush when unselected, so the border keeps its thickness
            // and the layout does not shift.
            TheBorder.BorderBrush = newIsSelected ? Brushes.LawnGreen : Brushes.Transparent;
        }

        public BitmapSource Source
        {
            get => (BitmapSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(BitmapSource), typeof(GeoImageControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                    OnSourceChanged));

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (GeoImageControl)d;
            var oldSource = (BitmapSource)e.OldValue;
            var newSource = target.Source;
            target.OnSourceChanged(oldSource, newSource);
        }

        protected virtual void OnSourceChanged(BitmapSource oldSource, BitmapSource newSource)
        {
            TheImage.Source = newSource;
        }

        public IGeoImageModel Model
        {
            // Any DataContext that is not an IGeoImageModel makes this cast throw.
            get => (IGeoImageModel)DataContext;
            set
            {
                DataContext = value;
                if (value == null)
                {
                    Source = null;
                    Width = 0;
                    Height = 0;
                    // Clearing the binding detaches the old model and drops IsSelected back to its
                    // default false, hiding the border.
                    BindingOperations.ClearBinding(this, IsSelectedProperty);
                }
                else
                {
                    // Model now reads the DataContext set above, so it is value; the model's image
                    // must be non-null for the size lines.
                    Source = Model.ImageSource;
                    Width = Source.PixelWidth;
                    Height = Source.PixelHeight;
                    // TwoWay so that setting IsSelected on the control also updates the model.
                    SetBinding(IsSelectedProperty, new Binding
                    {
                        Source = Model,
                        Path = new PropertyPath("IsSelected"),
                        Mode = BindingMode.TwoWay
                    });
                }
            }
        }

        public GeoImageControl()
        {
            InitializeComponent();
        }
    }
}
