/*
 * Draws a heading-and-bias indicator whose rotation and wedge width follow two dependency
 * properties, Heading and Angle. Changing Heading starts a rotation animation on PieHeadingXfrm
 * and PieHeadingXfrm2 that takes the shorter way round the circle from the angle currently shown.
 * Changing Angle moves the end points of leftLine/arc and leftLine2/arc2 along circular paths
 * built by GetArcGeometry, so both edges of the wedge slide around the rim instead of jumping.
 * Both animations last AnimationDuration, and each element pair receives the same animation
 * object, so the two copies stay in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.ExtensionMethods;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ELREVEX.Views.Analysis
{
    /// <summary>
    /// A User Control used to show heading and angle bias values.
    /// </summary>
    public partial class HeadingBias : UserControl
    {
        /// <summary>
        /// Heading defaults to 0, and every change, including one made by a binding, reaches the
        /// instance OnHeadingChanged through the static callback.
        /// </summary>
        public static readonly DependencyProperty HeadingProperty =
            DependencyProperty.Register("Heading", typeof(double), typeof(HeadingBias),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnHeadingChanged)));

        /// <summary>
        /// Length of both the rotation and the wedge animations; a subclass can assign it, and
        /// animations started after that use the new value.
        /// </summary>
        protected TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(250);

        public double Heading
        {
            get { return (double)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        /// <summary>
        /// The dependency property system needs a static callback, so this one casts the owner and
        /// forwards to the virtual instance method that subclasses can override.
        /// </summary>
        private static void OnHeadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeadingBias control = (HeadingBias)d;
            double old = (double)e.OldValue;
            // Reading the property here gives the new effective value.
            double newV = control.Heading;
            control.OnHeadingChanged(old, newV);
        }

        protected virtual void OnHeadingChanged(double oldHeading, double newHeading)
        {
            DoubleAnimation headingAnimation = new DoubleAnimation();
            // The % operator keeps the sign of newHeading, so -30 stays -30 and 370 becomes 10;
            // the result lies strictly between -360 and 360.
            double wrappedHeading = newHeading % 360;
            // While an animation is running this is the animated value, so a new heading continues
            // from wherever the rotation is at that moment.
            double currentAngle = PieHeadingXfrm.Angle;

            // Moving the target by a full turn when it is more than half a turn away keeps the
            // rotation at 180 degrees or less. Example: shown 350, new 10 gives delta -340, so the
            // target becomes 370 and the pie turns 20 degrees forward instead of 340 back. The
            // transform angle can therefore drift outside 0 to 360, and the next call handles that
            // the same way (shown 370, new 20 gives 380).
            double delta = wrappedHeading - currentAngle;
            if (delta > 180)
            {
                wrappedHeading -= 360;
            }
            else if (delta < -180)
            {
                wrappedHeading += 360;
            }
            // No From value is set, so the animation starts from the current animated angle.
            headingAnimation.To = wrappedHeading;
            if (wrappedHeading < currentAngle)
            {
                headingAnimation.By = -1;
            }

            headingAnimation.Duration = AnimationDuration;

            // Both transforms get the same animation, so the two rotating parts stay aligned.
            PieHeadingXfrm.BeginAnimation(RotateTransform.AngleProperty, headingAnimation);
            PieHeadingXfrm2.BeginAnimation(RotateTransform.AngleProperty, headingAnimation);
        }

        /// <summary>
        /// Angle defaults to 30 and sets the wedge half-width: each edge is drawn Angle degrees to
        /// one side of straight up.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(HeadingBias),
            new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnAngleChanged)));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeadingBias control = (HeadingBias)d;
            double old = (double)e.OldValue;
            double newV = control.Angle;
            control.OnAngleChanged(old, newV);
        }

        protected virtual void OnAngleChanged(double oldAngle, double newAngle)
        {
            // A value above 90 is still stored but not drawn, so the next change starts from that
            // old value clamped to 90. A negative value passes this check and is handled by
            // Math.Abs below.
            if (newAngle > 90.0)
            {
                return;
            }

            // Before layout ActualHeight is 0, so the radius check returns without touching the
            // shape, which keeps its current points.
            double radius = (this.ActualHeight / 2.0);
            if (radius < 1)
            {
                return;
            }

            // A negative angle is mirrored to a positive one and every angle is kept within 0..90,
            // so each edge stays in the upper half of the circle.
            double newAngleVal = Math.Abs(newAngle).Clamp(0, 90.0);
            double oldAngleVal = Math.Abs(oldAngle).Clamp(0, 90.0);
            double centerX = radius;
            double centerY = radius;
            double newTheta = newAngleVal.DegToRad();
            double oldTheta = oldAngleVal.DegToRad();

            // Angles are measured from straight up, with x = r·sinθ and y = −r·cosθ because screen
            // y points down. Example: radius 50 and angle 30 give a left point of (25, 6.7) and a
            // right point of (75, 6.7) after the centre (50, 50) is added.
            double leftLineX = -radius * Math.Sin(newTheta);
            double leftLineY = -radius * Math.Cos(newTheta);
            double arcEndpointX = radius * Math.Sin(newTheta);
            double arcEndpointY = -radius * Math.Cos(newTheta);

            double leftLineX2 = -radius * Math.Sin(oldTheta);
            double leftLineY2 = -radius * Math.Cos(oldTheta);
            double arcEndpointX2 = radius * Math.Sin(oldTheta);
            double arcEndpointY2 = -radius * Math.Cos(oldTheta);

            // point1 and point1b are the new left and right edge points; point2 and point2b are
            // the old ones.
            Point point1 = new Point(leftLineX + centerX, leftLineY + centerY);
            Point point2 = new Point(leftLineX2 + centerX, leftLineY2 + centerY);

            Point point1b = new Point(arcEndpointX + centerX, arcEndpointY + centerY);
            Point point2b = new Point(arcEndpointX2 + centerX, arcEndpointY2 + centerY);

            // A wider angle moves the left edge counterclockwise on screen, from the top towards
            // the left, and the right edge clockwise; a narrower angle reverses both.
            SweepDirection dirOld = newAngle > oldAngle ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
            SweepDirection dirNew = newAngle < oldAngle ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;

            // Each path runs along the rim from the old point to the new one, so the segment end
            // slides along the circle; HoldEnd keeps the final point once the animation finishes.
            var arcGeomOld = GetArcGeometry(point2, point1, radius, dirOld);
            var pointAnimLine = new PointAnimationUsingPath()
            {
                Duration = AnimationDuration,
                PathGeometry = arcGeomOld,
                FillBehavior = FillBehavior.HoldEnd
            };

            var arcGeomNew = GetArcGeometry(point2b, point1b, radius, dirNew);
            var pointAnimArc = new PointAnimationUsingPath()
            {
                Duration = AnimationDuration,
                PathGeometry = arcGeomNew,
                FillBehavior = FillBehavior.HoldEnd
            };

            // Skips the animation when the clamped angle did not change, for example old -10 and
            // new 10, because the path would have zero length.
            if (point2 != point1 && point2b != point1b)
            {
                // Both wedge copies share the same two animations.
                leftLine.BeginAnimation(LineSegment.PointProperty, pointAnimLine);
                arc.BeginAnimation(ArcSegment.PointProperty, pointAnimArc);

                leftLine2.BeginAnimation(LineSegment.PointProperty, pointAnimLine);
                arc2.BeginAnimation(ArcSegment.PointProperty, pointAnimArc);
            }
        }

        /// <summary>
        /// Helper method to create an arc geometry between a start and end point.
        /// </summary>
        private PathGeometry GetArcGeometry(Point startPoint, Point endPoint, double radius, SweepDirection sweepDirection)
        {
            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure
            {
                StartPoint = startPoint,
            };
            // A size equal to the radius keeps the arc on the control's circle. A small arc is
            // enough because the old and new points are at most 90 degrees apart.
            var arcSegment = new ArcSegment
            {
                Size = new Size(radius, radius),
                Point = new Point(endPoint.X, endPoint.Y),
                SweepDirection = sweepDirection,
                IsLargeArc = false,
            };
            pathFigure.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pathFigure);
            return pathGeometry;
        }



        public HeadingBias()
        {
            // Creates the named transforms and segments that the change callbacks animate.
            InitializeComponent();
        }
    }
}
