/*
 * Draws a marker shape for a layback change, built from the LaybackMarkerGeometry resource.
 * Assigning a non-null LaybackChange colours the marker orange and rebuilds the shape. A FlagSize
 * change rebuilds it too. Both paths go through SetFlagSize, which does nothing while
 * LaybackChange is null. Otherwise it calls RenderFlag to replace the shape in LayoutRoot, then
 * applies the size and margin. The control also implements IMarkerControl, and Reset returns it to
 * a visible, unselected state with no layback change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Shared
{
    public partial class LaybackMarkerControl : UserControl, IMarkerControl
    {
        /// <summary>
        /// The one shape this control has added to LayoutRoot. RenderFlag removes it before adding
        /// the replacement, so rebuilds never stack shapes.
        /// </summary>
        private Shape Flag;

        #region LaybackChange Dependency Property

        public static readonly DependencyProperty LaybackChangeProperty =
            DependencyProperty.Register("LaybackChange",
            typeof(LaybackChangeVO), typeof(LaybackMarkerControl),
            new FrameworkPropertyMetadata(null,
                OnMarkerChanged
            )
        );

        public LaybackChangeVO LaybackChange
        {
            get { return (LaybackChangeVO)GetValue(LaybackChangeProperty); }
            set { SetValue(LaybackChangeProperty, value); }
        }

        private static void OnMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((LaybackMarkerControl)d).OnMarkerChanged(e);

        protected virtual void OnMarkerChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null value leaves the existing flag and foreground as they were. Clearing the
            // property, as Reset does, therefore does not remove the drawn flag.
            if (e.NewValue != null)
            {
                // Set before SetFlagSize because RenderFlag copies Foreground into the new shape's
                // Fill.
                this.Foreground = new SolidColorBrush( Colors.Orange);
                SetFlagSize();
            }
        }
        #endregion

        #region Constructor
        public LaybackMarkerControl()
        {
            InitializeComponent();
        }
        #endregion

        #region IMarkerControl Members

        public bool IsLocked { get;  }

        public bool IsSelected { get; set; }

        #endregion
        #region FlagSize DependencyProperty

        public double FlagSize
        {
            get { return (double)GetValue(FlagSizeProperty); }
            set { SetValue(FlagSizeProperty, value); }
        }

        private static void OnFlagSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((LaybackMarkerControl)d).OnFlagSizeChanged(e);

        protected virtual void OnFlagSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            SetFlagSize();
        }
        #endregion
        #region FlagSize DependencyProperty

        public static readonly DependencyProperty FlagSizeProperty = 
            DependencyProperty.Register("FlagSize",
            typeof(double), typeof(LaybackMarkerControl),
            new FrameworkPropertyMetadata(1.0,
                OnFlagSizeChanged
           )
        );

        private void SetFlagSize()
        {
            // With no layback change there is nothing to draw. A FlagSize change made first only
            // takes effect once LaybackChange is set.
            if (LaybackChange == null)
                return;

            // The shape is rebuilt on every call. Its 12 by 12 size and its margin from
            // RenderNormalMarker are then overridden below.
            RenderFlag();

            // Any size above 1 picks the large flag. The default 1.0 and anything smaller,
            // including 0 or negative values, pick the small one.
            if (FlagSize > 1)
            {
                Flag.Width = 15;
                Flag.Height = 24;
                Flag.Margin = new Thickness(-7, 0, 0, 0);
            }
            else
            {
                Flag.Width = 9;
                Flag.Height = 12;
                Flag.Margin = new Thickness(-4, 0, 0, 0);
            }
        }
        private void RenderFlag()
        {
            if (Flag != null)
            {
                LayoutRoot.Children.Remove(Flag);
            }

            Shape shape = RenderNormalMarker();

            // Copies the brush assigned at this moment. A later Foreground change does not reach
            // this shape until it is rebuilt.
            shape.Fill = this.Foreground;

            shape.Stroke = this.BorderBrush;

            // Replace the flag
            Flag = shape;

            LayoutRoot.Children.Add(Flag);
        }

        private Shape RenderNormalMarker()
        {
            // FindResource looks through this element, its ancestors and the application
            // resources, and throws if LaybackMarkerGeometry is not found.
            return new Path()
            {
                Width = 12,
                Height = 12,
                Margin = new Thickness(-4, 1, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Stretch = Stretch.Uniform,
                Data = (Geometry)FindResource("LaybackMarkerGeometry")
            };
        }

        public void SetMarkerTime(DateTime theTime)
        {
            // Changes the existing object in place, so the property callback does not run and
            // nothing is redrawn. LaybackChange must be non-null, which it is not after Reset.
            this.LaybackChange.ChangeTime = theTime;
        }

        public void Reset()
        {
            // Clearing LaybackChange below does not redraw anything. IsSelected is a plain
            // property, so resetting it has no visual effect here.
            this.Visibility = Visibility.Visible;
            this.LaybackChange = null;
            this.IsSelected = false;
        }
        #endregion
    }
}
