/*
 * Shows analysis results from a presentation model held in DataContext. Once the window has
 * loaded, it asks the model to calculate and binds the series results to the list. Buttons pass
 * straight to model methods for saving the target, plotting the selection and copying the
 * location. Moving the mouse over the FFT image shows the frequency under the cursor. The model
 * closes the window by raising RequestClose, which is wired up when Model is assigned, and Model
 * must be set before Loaded fires because RefreshCalculation reads it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace ELREVEX.Views.Analysis
{
    public partial class AnalysisDialog : Window, IAnalysisDialog
    {
        /// <summary>
        /// Caption defaults to "Analysis". Each change goes through the static callback to the
        /// virtual instance hook, which does nothing here but lets subclasses react.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(AnalysisDialog),
                new FrameworkPropertyMetadata("Analysis", OnCaptionChanged));

        public AnalysisDialog()
        {
            InitializeComponent();
            // The constructor finishes before a caller can assign Model, so the first calculation
            // waits until Loaded, when the DataContext is in place.
            Loaded += AnalysisDialog_Loaded;
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (AnalysisDialog)d;
            var oldCaption = (string)e.OldValue;
            var newCaption = source.Caption;
            source.OnCaptionChanged(oldCaption, newCaption);
        }

        protected virtual void OnCaptionChanged(string oldCaption, string newCaption)
        {
        }

        private void AnalysisDialog_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshCalculation();
        }

        /// <summary>
        /// These explicit interface members let code that holds only IAnalysisDialog open the
        /// window modeless or modal through the Window base methods.
        /// </summary>
        void IAnalysisDialog.Show()
        {
            base.Show();
        }

        bool? IAnalysisDialog.ShowDialog()
        {
            return base.ShowDialog();
        }

        public IAnalysisPresentationModel Model
        {
            // The DataContext is cast directly, so a DataContext of another type throws
            // InvalidCastException rather than returning null.
            get { return (IAnalysisPresentationModel)this.DataContext; }
            set
            {
                this.DataContext = value;
                // This handler lets the model close the dialog by raising RequestClose.
                value.RequestClose += DataContext_RequestClose;
            }
        }

        void DataContext_RequestClose(object sender, System.EventArgs e)
        {
            this.Close();
        }

        public void RefreshCalculation()
        {
            // The result of Calculate becomes the list's ItemsSource as it is, replacing whatever
            // the list showed before.
            var seriesResults = this.Model.Calculate();
            SeriesListView.ItemsSource = seriesResults;
        }

        private void RefreshFft()
        {
            ImageSource image = this.Model.GraphFftImage();
            this.fftImage.Source = image;
        }

        private void SaveTargetButton_OnClick(object sender, RoutedEventArgs e)
        {
            Model.SaveTarget();
        }

        private void GotoTimeSpan_OnClick(object sender, RoutedEventArgs e)
        {
            Model.PlotSelection();
        }
        private void Copy_Location_OnClick(object sender, RoutedEventArgs e)
        {
            // The copy call returns the text it copied. A null or empty result is taken to mean
            // the location was unknown, and only the failure message is shown.
            if (string.IsNullOrEmpty(this.Model.CopyLocationToClipboard()))
            {
                MessageBox.Show("Location unknown");
                return;
            }
            MessageBox.Show("Target Location Copied to Clipboard");
        }

        private void FftImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            // The position is taken relative to the image, so X runs from 0 at its left edge to
            // ActualWidth at its right.
            var position = e.MouseDevice.GetPosition(this.fftImage);
            var result = FftBucketAtPosition(position.X, this.fftImage.ActualWidth);
            fftCursorTextBlock.Text = result ?? "";
        }

        /// <summary>
        /// Maps the cursor's x position to a bucket in the first half of FrequencyBuckets. The first
        /// bar is bucket 1, as the DC term is not drawn: with 101 buckets and a 400 px image, x = 200
        /// gives 1 + 200/400 × 50 = index 26. The far right edge gives index 51.
        /// </summary>
        private string FftBucketAtPosition(double posX, double fftImageActualWidth)
        {
            // A zero image width gives infinity or NaN before the cast to int, and an empty bucket
            // array gives an index past its end.
            int index = 1 + (int)(posX / fftImageActualWidth * ((Model.FrequencyBuckets.Length - 1) / 2.0));
            // The bucket value is shown with two decimals and the current culture's separator,
            // then "Hz", so 12.345 becomes "12.35Hz".
            return $"{this.Model.FrequencyBuckets[index]:F2}Hz";
        }

    }
}
