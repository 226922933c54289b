using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using ELREVEX.Model;
using ELREVEX.Infrastructure;
using System.Windows.Media;
using ELREVEX.Infrastructure.ExtensionMethods;


namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Interaction logic for Compass.xaml
    /// </summary>
    public partial class Compass : UserControl
    {
        /// <summary>
        /// Gets or sets the number of readings averaged to calculate the direction.
        /// </summary>
        public int ReadingsToUseToCalculateDirection { get; set; }

        public Compass()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Window1_Loaded);

            Rose = BG;

            this.LayoutRoot.PreviewMouseMove += new MouseEventHandler(Canvas_MouseMove);
            Rose.MouseLeftButtonDown += new MouseButtonEventHandler(Rose_MouseLeftButtonDown);
            Rose.MouseLeftButtonUp += new MouseButtonEventHandler(Rose_MouseLeftButtonUp);
            Rose.MouseLeave += new MouseEventHandler(LayoutRoot_MouseLeave);
            Rose.MouseEnter += new MouseEventHandler(LayoutRoot_MouseEnter);

            ReadingsToUseToCalculateDirection = AppSettings.ReadingsToUseToRotateMap;
        }


        private void updateDirection()
        {
            // Track is negated so that the rose turns opposite to the boat's course, keeping north
            // on the map correct while the course stays at the top.
            this.Direction = CalculateAveragedDirection(-Gps.Track);
        }

        protected double CalculateAveragedDirection(double newDirection)
        {
            // if we've changed the settings then we'll need to re-enqueue or dequeue the buffer
            // until it is the correct size to respond to the current setting
            ReadingsToUseToCalculateDirection = AppSettings.ReadingsToUseToRotateMap;
            // The buffer is resized on every call, so the setting can change at any time. This is
            // the Compass counterpart of the check in Boat.
            UpdateDirectionBuffer();


            double averagedDirection;
            // if we've got any readings
            if (directionBuffer.Count > 1)
            {
                // remove the first average heading from the buffer
                directionBuffer.Dequeue();

                //  add the current actual heading
                directionBuffer.Enqueue(newDirection);

                // The circular mean is used so headings on either side of north do not average to
                // south. For example, -350 and -10 give 0.
                var sumOfCos = directionBuffer.Sum(a => Math.Cos(a.DegToRad()));

                // Atan2 returns -180..180 degrees, and WrapAngle normalises the result.
                averagedDirection = Math.Atan2(
                        directionBuffer.Sum(a => Math.Sin(a.DegToRad())),
                        sumOfCos)
                    .RadToDeg();
                // normalise the heading
                averagedDirection = averagedDirection.WrapAngle();
            }
            else
            {
                // This would be a very odd case indeed...
                averagedDirection = newDirection;
            }

            return averagedDirection;

        }

        private void UpdateDirectionBuffer()
        {
            // so add the heading reading X number of times
            while (directionBuffer.Count < ReadingsToUseToCalculateDirection)
            {
                // Padding uses the negated Gps.Track, matching the sign of the new readings.
                directionBuffer.Enqueue(-Gps.Track);
            }

            while (directionBuffer.Count > ReadingsToUseToCalculateDirection)
            {
                directionBuffer.Dequeue();
            }
        }

        private void Rose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartRotating(e.GetPosition(LayoutRoot));
        }

        private void Rose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopRotating();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            Widget.Foreground = System.Windows.Media.Brushes.LightBlue;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            Widget.Foreground = System.Windows.Media.Brushes.White;
            // Leaving the rose ends a drag, which also releases capture.
            StopRotating();
        }

        private void LayoutRoot_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
        }

        private void LayoutRoot_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
        }

        private void StartRotating(Point clickPoint)
        {
            Rotating = true;
            // A manual drag always drops the GPS lock. Otherwise the next track update would snap
            // the rose back.
            IsLockedToGps = false;
            Widget.Foreground = System.Windows.Media.Brushes.LawnGreen;
            // The angle under the pointer when the drag starts, less the current direction, is
            // remembered, so the rose turns by how far the pointer moves rather than jumping so
            // its zero points at the cursor.
            OffsetAngle = AngleToPoint(clickPoint) - Direction;

            // Mouse capture keeps move and up events coming to the rose while the pointer is
            // outside its bounds during a drag.
            Rose.CaptureMouse();
        }

        private void StopRotating()
        {
            Widget.Foreground = System.Windows.Media.Brushes.LightBlue;
            Rotating = false;
            Rose.ReleaseMouseCapture();
        }

        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            // Centre is fixed at load. If the control is resized later, drag angles are measured
            // about the old centre.
            Centre = new Point(LayoutRoot.ActualWidth / 2, LayoutRoot.ActualHeight / 2);

            RotateTransform rotateTransform = new RotateTransform(0);
            Rose.RenderTransform = rotateTransform;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (Rotating)
            {
                Point newPoint = e.GetPosition(LayoutRoot);

                // Moves are read from LayoutRoot through a preview handler, so the drag keeps
                // tracking even over the widget and button layered above the rose.
                Direction = AngleToPoint(newPoint) - OffsetAngle;
            }
        }

        private double AngleToPoint(Point position)
        {
            // Centre minus position gives the vector from the pointer to the centre. The angle is
            // therefore 180 degrees from the pointer's bearing, but the offset subtraction cancels
            // this out.
            double dx = Centre.X - position.X;
            double dy = Centre.Y - position.Y;

            return Math.Atan2(dy, dx) * 180.0 / Math.PI;
        }



        private void CenterButton_Click(object sender, RoutedEventArgs e)
        {
            // The button has two states. The first press resets the rose to north. A second press,
            // while the rose is already at 0 and unlocked, locks it to GPS.
            if (Direction == 0 && !IsLockedToGps)
            {
                IsLockedToGps = true;
                return;
            }
            else
            {
                IsLockedToGps = false;
                Direction = 0;
                return;
            }
        }

        #region IsLockedToGps


        /// <summary>
        /// Gets or sets a value indicating whether the position of the compass is controlled by an external source or by the user.
        /// </summary>
        /// <value><c>true</c> if position is locked to GPS; otherwise, <c>false</c>.</value>
        public bool IsLockedToGps
        {
            get { return (bool)GetValue(IsLockedToGpsProperty); }
            set { SetValue(IsLockedToGpsProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:IsLockedToGps"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLockedToGpsProperty =
            DependencyProperty.Register("IsLockedToGps", typeof(bool), typeof(Compass),
                                        new FrameworkPropertyMetadata(false, OnIsLockedToGpsChanged));

        private static void OnIsLockedToGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Compass p = (Compass)d;
            bool oldIsLockedToGps = (bool)e.OldValue;
            bool newIsLockedToGps = p.IsLockedToGps;
            p.OnIsLockedToGpsChanged(oldIsLockedToGps, newIsLockedToGps);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:IsLockedToGps"/> property.
        /// </summary>
        /// <param name="oldIsLockedToGps">if set to <c>true</c> [old is locked to GPS].</param>
        /// <param name="newIsLockedToGps">if set to <c>true</c> [new is locked to GPS].</param>
        protected virtual void OnIsLockedToGpsChanged(bool oldIsLockedToGps, bool newIsLockedToGps)
        {
        }
        #endregion


        #region ShowControls


        /// <summary>
        /// Gets or sets a value indicating whether [show controls].
        /// </summary>
        /// <value><c>true</c> if [show controls]; otherwise, <c>false</c>.</value>
        public bool ShowControls
        {
            get { return (bool)GetValue(ShowControlsProperty); }
            set { SetValue(ShowControlsProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ShowControls"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowControlsProperty =
            DependencyProperty.Register("ShowControls", typeof(bool), typeof(Compass),
                                        new FrameworkPropertyMetadata(true, OnShowControlsChanged));

        private static void OnShowControlsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Compass p = (Compass)d;
            bool oldShowControls = (bool)e.OldValue;
            bool newShowControls = p.ShowControls;
            p.OnShowControlsChanged(oldShowControls, newShowControls);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:ShowControls"/> property.
        /// </summary>
        /// <param name="oldShowControls">if set to <c>true</c> [old show controls].</param>
        /// <param name="newShowControls">if set to <c>true</c> [new show controls].</param>
        protected virtual void OnShowControlsChanged(bool oldShowControls, bool newShowControls)
        {
        }
        #endregion

        #region Direction


        /// <summary>
        /// Gets or sets the compass angle in degrees.
        /// </summary>
        /// <value>The angle.</value>
        public double Direction
        {
            get { return (double)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Direction"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(double), typeof(Compass),
                                        new FrameworkPropertyMetadata((double)0, OnDirectionChanged));

        private static void OnDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Compass p = (Compass)d;
            double oldDirection = (double)e.OldValue;
            double newDirection = p.Direction;
            p.OnDirectionChanged(oldDirection, newDirection);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Direction"/> property.
        /// </summary>
        /// <param name="oldDirection">The old angle.</param>
        /// <param name="newDirection">The new angle.</param>
        protected virtual void OnDirectionChanged(double oldDirection, double newDirection)
        {
            // A fresh RotateTransform is put in place on every change. This replaces any shared or
            // frozen transform, so setting Angle below always succeeds.
            if (Rose.RenderTransform != null)
            {
                Rose.RenderTransform = new RotateTransform();
            }
            var val = Rose.RenderTransform as RotateTransform;
            if (val != null)
            {
                val.Angle = Direction;
            }
        }
        #endregion

        #region Gps


        /// <summary>
        /// Gets or sets the current GPS.
        /// </summary>
        /// <value>The GPS.</value>
        public IGPSBase Gps
        {
            get { return (IGPSBase)GetValue(GpsProperty); }
            set { SetValue(GpsProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:Gps"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GpsProperty =
            DependencyProperty.Register("Gps", typeof(IGPSBase), typeof(Compass),
                                        new FrameworkPropertyMetadata((IGPSBase)null, OnGpsChanged));

        private static void OnGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Compass p = (Compass)d;
            IGPSBase oldGps = (IGPSBase)e.OldValue;
            IGPSBase newGps = p.Gps;
            p.OnGpsChanged(oldGps, newGps);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:Gps"/> property.
        /// </summary>
        /// <param name="oldGps">The old GPS.</param>
        /// <param name="newGps">The new GPS.</param>
        protected virtual void OnGpsChanged(IGPSBase oldGps, IGPSBase newGps)
        {
            if (newGps != null)
            {
                // GpsTrack is bound to the GPS source's Track property, so track changes arrive
                // through OnGpsTrackChanged without polling. Setting Gps to null leaves the old
                // binding in place.
                var myBinding = new Binding(GPSBase.TrackProperty.Name)
                {
                    Source = newGps
                };
                this.SetBinding(GpsTrackProperty, myBinding);
            }

        }
        #endregion

        #region GpsTrack


        /// <summary>
        /// Gets or sets the GPS Track.
        /// </summary>
        /// <value>The GPS angle.</value>
        public double GpsTrack
        {
            get { return (double)GetValue(GpsTrackProperty); }
            set { SetValue(GpsTrackProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:GpsTrack"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GpsTrackProperty =
            DependencyProperty.Register("GpsTrack", typeof(double), typeof(Compass),
                                        new FrameworkPropertyMetadata((double)0, OnGpsTrackChanged));

        private static void OnGpsTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Compass p = (Compass)d;
            double oldGpsTrack = (double)e.OldValue;
            double newGpsTrack = p.GpsTrack;
            p.OnGpsTrackChanged(oldGpsTrack, newGpsTrack);
        }

        /// <summary>
        /// Handles a change of the <see cref="P:GpsTrack"/> property.
        /// </summary>
        /// <param name="oldGpsTrack">The old GPS Track.</param>
        /// <param name="newGpsTrack">The GPS Track.</param>
        protected virtual void OnGpsTrackChanged(double oldGpsTrack, double newGpsTrack)
        {
            // Track updates only move the rose while it is locked to GPS. Unlocked, the rose keeps
            // the angle the user set.
            if (IsLockedToGps && Gps != null)
            {
                updateDirection();
            }

        }
        #endregion


        #region Private Members

        private Point Centre;
        private double OffsetAngle;
        private Panel Rose;
        private bool Rotating;
        private int bufferFactor = 10;
        /// <summary>
        /// This holds negated track readings in degrees. Its size follows
        /// AppSettings.ReadingsToUseToRotateMap.
        /// </summary>
        private Queue<double> directionBuffer = new Queue<double>();

        #endregion


    }
}
