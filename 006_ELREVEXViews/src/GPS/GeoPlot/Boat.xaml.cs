using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Interaction logic for Boat.xaml
    /// </summary>
    public partial class Boat : UserControl
    {
        public Boat()
        {
            InitializeComponent();
            // Binds the control's own dependency properties in XAML against itself.
            this.DataContext = this;
            // The buffer size is captured here. CalculateAveragedTrack compares against it to
            // notice when the setting changes.
            ReadingsToUseToCalculateHeading = AppSettings.ReadingsToUseToCalculateBoatHeading;
        }

        private Queue<double> trackBuffer = new Queue<double>();
        public int ReadingsToUseToCalculateHeading { get; set; }


        #region Scale
        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Scale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(Boat),
                                        new FrameworkPropertyMetadata((double)1, OnScaleChanged));

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Boat)d).OnScaleChanged(e);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Scale"/> property.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnScaleChanged(DependencyPropertyChangedEventArgs e)
        {
            // The boat keeps a fixed 1:3 shape as it scales. The left offset of minus half the
            // width centres it on the canvas origin.
            BoatPath.Width = 2 * Scale;
            BoatPath.Height = 6 * Scale;
            BoatPath.SetValue(Canvas.LeftProperty, -1 * BoatPath.Width / 2);
        }
        #endregion


        #region Latitude


        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double Latitude
        {
            get { return (double)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Latitude"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LatitudeProperty =
            DependencyProperty.Register("Latitude", typeof(double), typeof(Boat),
                                        new FrameworkPropertyMetadata((double)0, OnLatitudeChanged));

        private static void OnLatitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Boat)d).OnLatitudeChanged(e);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Latitude"/> property.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnLatitudeChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Longitude


        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double Longitude
        {
            get { return (double)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Longitude"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LongitudeProperty =
            DependencyProperty.Register("Longitude", typeof(double), typeof(Boat),
                                        new FrameworkPropertyMetadata((double)0, OnLongitudeChanged));

        private static void OnLongitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Boat)d).OnLongitudeChanged(e);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Longitude"/> property.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnLongitudeChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Speed


        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>The speed.</value>
        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Speed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register("Speed", typeof(double), typeof(Boat),
                                        new FrameworkPropertyMetadata((double)0, OnSpeedChanged));

        private static void OnSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Boat)d).OnSpeedChanged(e);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Speed"/> property.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSpeedChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateToolTip();

        }
        #endregion

        #region Track


        /// <summary>
        /// Gets or sets the track.
        /// </summary>
        /// <value>The track.</value>
        public double Track
        {
            get { return (double)GetValue(TrackProperty); }
            set { SetValue(TrackProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Track"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.Register("Track", typeof(double), typeof(Boat),
                                        new FrameworkPropertyMetadata((double)0, OnTrackChanged));

        private static void OnTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Boat)d).OnTrackChanged(e);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Track"/> property.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnTrackChanged(DependencyPropertyChangedEventArgs e)
        {
            updateAngle();
        }
        #endregion

        #region BearingLineLength


        /// <summary>
        /// Gets or sets the length of the bearing line.
        /// </summary>
        /// <value>The length of the bearing line.</value>
        public double BearingLineLength
        {
            get { return (double)GetValue(BearingLineLengthProperty); }
            set { SetValue(BearingLineLengthProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:BearingLineLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BearingLineLengthProperty =
            DependencyProperty.Register("BearingLineLength", typeof(double), typeof(Boat),
                                        new FrameworkPropertyMetadata((double)15, OnBearingLineLengthChanged));

        private static void OnBearingLineLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Boat p = (Boat)d;
            double oldBearingLineLength = (double)e.OldValue;
            double newBearingLineLength = p.BearingLineLength;
            p.OnBearingLineLengthChanged(oldBearingLineLength, newBearingLineLength);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:BearingLineLength"/> property.
        /// </summary>
        /// <param name="oldBearingLineLength">The old bearing line length.</param>
        /// <param name="newBearingLineLength">The new bearing line length.</param>
        protected virtual void OnBearingLineLengthChanged(double oldBearingLineLength, double newBearingLineLength)
        {
        }
        #endregion

        #region GeoPosition


        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public GeoPoint GeoPosition
        {
            get { return (GeoPoint)GetValue(GeoPositionProperty); }
            set { SetValue(GeoPositionProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:GeoPosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GeoPositionProperty =
            DependencyProperty.Register("GeoPosition", typeof(GeoPoint), typeof(Boat),
                                        new FrameworkPropertyMetadata((GeoPoint)null, OnGeoPositionChanged));

        private static void OnGeoPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Boat p = (Boat)d;
            GeoPoint oldGeoPosition = (GeoPoint)e.OldValue;
            GeoPoint newGeoPosition = p.GeoPosition;
            p.OnGeoPositionChanged(oldGeoPosition, newGeoPosition);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:GeoPosition"/> property.
        /// </summary>
        /// <param name="oldGeoPosition">The old position.</param>
        /// <param name="newGeoPosition">The new position.</param>
        protected virtual void OnGeoPositionChanged(GeoPoint oldGeoPosition, GeoPoint newGeoPosition)
        {
            if (newGeoPosition == null)
                return;
            // Each hemisphere is shown as a letter with an absolute value, so -33.5 prints as
            // 33.50000°S. The value is rounded to 7 places, then formatted to 5.
            var lat = string.Format("{0:0.00000}°{1}",
                Math.Abs(newGeoPosition.Latitude).RoundToPrecision(7),
                newGeoPosition.Latitude < 0 ? "S" : "N");
            var lng = string.Format("{0:0.00000}°{1}",
                Math.Abs(newGeoPosition.Longitude).RoundToPrecision(7),
                newGeoPosition.Longitude < 0 ? "W" : "E");
            // This replaces the speed tooltip. Whichever of Speed or GeoPosition changed last
            // decides what the tooltip shows.
            this.ToolTip = lat + " " + lng;
        }
        #endregion

        #region private methods

        #region updateAngle()
        private void updateAngle()
        {
            // Track is read again inside the averaging when the buffer is seeded or resized, so
            // that step and the new reading both come from the same value here.
            var angle = CalculateAveragedTrack(this.Track);

            // The centre (0, 1) is in pixels, not relative units, so the boat turns about a point
            // one unit below the canvas origin rather than its middle.
            this.RenderTransform = new RotateTransform(angle, 0, 1);
        }
        #endregion

        /// <summary>
        /// Returns the circular mean of the last ReadingsToUseToCalculateHeading track readings, in
        /// degrees, so a swing across north averages correctly: 350 and 10 give 0, where a plain
        /// mean would give 180.
        /// </summary>
        protected double CalculateAveragedTrack(double newTrack)
        {
            // The setting can change while the app runs, so the buffer is padded or trimmed to the
            // new size before the average is taken. Padding uses the current Track, which biases
            // the average towards the latest reading until older values roll out.
            if (AppSettings.ReadingsToUseToCalculateBoatHeading != ReadingsToUseToCalculateHeading)
            {
                ReadingsToUseToCalculateHeading = AppSettings.ReadingsToUseToCalculateBoatHeading;

                while (trackBuffer.Count < ReadingsToUseToCalculateHeading)
                {
                    trackBuffer.Enqueue(this.Track);
                }

                while (trackBuffer.Count > ReadingsToUseToCalculateHeading)
                {
                    trackBuffer.Dequeue();
                }
            }

            // An empty buffer means this is the first reading, or the setting has dropped to zero.
            // When the setting is zero the loop below adds nothing, and the average falls back to
            // Track.
            double averagedTrack;
            // we need to set up the buffer
            if (trackBuffer.Count == 0)
            {
                // so add the heading reading X number of times
                for (int i = 0; i < ReadingsToUseToCalculateHeading; i++)
                {
                    trackBuffer.Enqueue(this.Track);
                }
            }
            // if we've got any readings
            if (trackBuffer.Count > 1)
            {
                // remove the first average heading from the buffer
                trackBuffer.Dequeue();

                //  add the current actual heading
                trackBuffer.Enqueue(newTrack);

                // Summing unit vectors and taking Atan2 avoids the wrap at 0/360. Sines and
                // cosines of 350 and 10 sum to about (0, 1.97), which gives 0 degrees.
                var sumOfCos = trackBuffer.Sum(a => Math.Cos(a.DegToRad()));

                // Atan2 returns -180..180 degrees. WrapAngle brings the result into the range the
                // rest of the display expects.
                averagedTrack = Math.Atan2(
                        trackBuffer.Sum(a => Math.Sin(a.DegToRad())),
                        sumOfCos)
                    .RadToDeg();
                // normalise the heading
                averagedTrack = averagedTrack.WrapAngle();
            }
            else
            {
                // This would be a very odd case indeed...
                averagedTrack = this.Track;
            }

            return averagedTrack;
        }


        private void UpdateToolTip()
        {
            // This overwrites any position tooltip until GeoPosition changes again.
            this.ToolTip = "Speed: " + Speed.ToString("0.0");
        }

        #endregion



    }
}
