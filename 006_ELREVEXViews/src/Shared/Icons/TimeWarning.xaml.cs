/*
 * Warning icon whose triangle fill is a dependency property, set at construction from a resource
 * lookup. Its change callback forwards to an overridable instance hook that is empty here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared.Icons
{
    public partial class TimeWarning : UserControl
    {
        public static readonly DependencyProperty TriangleFillProperty =
        DependencyProperty.Register("TriangleFill", typeof(Brush), typeof(TimeWarning),
        new FrameworkPropertyMetadata(null, OnTriangleFillChanged));

        public TimeWarning()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the control's own resources can be searched.
            // TryFindResource returns null when the key is missing, leaving the fill null.
            TriangleFill = (Brush)TryFindResource("AmberWarningGradient");
        }

        public Brush TriangleFill
        {
            get { return (Brush)GetValue(TriangleFillProperty); }
            set { SetValue(TriangleFillProperty, value); }
        }

        /// <summary>
        /// The cast holds because the property is registered only on TimeWarning.
        /// </summary>
        private static void OnTriangleFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeWarning)d).OnTriangleFillChanged(e);
        }

        protected virtual void OnTriangleFillChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
