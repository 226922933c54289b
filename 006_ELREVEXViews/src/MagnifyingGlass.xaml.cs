using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views
{
    /// <summary>
    /// Visual element shown when user hovers over a SeriesSelector
    /// </summary>
    public partial class MagnifyingGlass : UserControl
    {
        /// <summary>
        /// Identifies the ZoomInProperty dependency property
        /// </summary>
        public static readonly DependencyProperty ZoomInProperty = DependencyProperty.Register(
            "ZoomIn", typeof (bool), typeof (MagnifyingGlass), new FrameworkPropertyMetadata(true, OnZoomInChanged));

        /// <summary>
        /// Default is true, so a new glass shows the zoom-in state.
        /// </summary>
        static void OnZoomInChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagnifyingGlass) d).OnZoomInChanged(e);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ZoomInProperty property.
        /// </summary>
        protected virtual void OnZoomInChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Property determines the display value of the glass.
        /// </summary>
        public bool ZoomIn
        {
            // Registered as bool with a non-null default, so the unboxing cast is always valid.
            get { return (bool) GetValue(ZoomInProperty); }
            set { SetValue(ZoomInProperty, value); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MagnifyingGlass()
        {
            this.InitializeComponent();
        }
    }
}
