using System.Windows;
using System.Windows.Controls;
using ELREVEX.Model;

namespace ELREVEX.Views
{
    /// <summary>
    /// This class represents the visual element of a GPS's avatar
    /// </summary>
    public partial class GPSMiniStatus : UserControl
    {
        /// <summary>
        /// Public accessor, listenance and change notification for the GPS property
        /// </summary>
        public static readonly DependencyProperty GPSProperty = DependencyProperty.Register(
            "GPS", typeof (IGPSBase), typeof (GPSMiniStatus), new FrameworkPropertyMetadata(null, OnGPSChanged));

        /// <summary>
        /// The change callback receives a null old or new value when the GPS is cleared or first
        /// assigned.
        /// </summary>
        static void OnGPSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GPSMiniStatus) d).OnGPSChanged(e);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the GPS property.
        /// </summary>
        protected virtual void OnGPSChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public GPSMiniStatus()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// May be null, which is the registered default, until a GPS is supplied.
        /// </summary>
        public IGPSBase GPS
        {
            get { return (IGPSBase) GetValue(GPSProperty); }
            set { SetValue(GPSProperty, value); }
        }

    }
}
