using ELREVEX.Views.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ELREVEX.Views
{
    /// <summary>
    ///     Visual element for the GPS link avatar.
    /// </summary>
    public partial class GpsLinkAvatar : UserControl
    {

        /// <summary>
        /// Identifies the IsInternalGps dependency property
        /// </summary>
        public static readonly DependencyProperty IsInternalGpsProperty = DependencyProperty.Register(
            "IsInternalGps", typeof (bool), typeof (GpsLinkAvatar), new FrameworkPropertyMetadata(false, OnIsInternalGpsChanged));

        /// <summary>
        /// WPF calls this static callback only when the stored value actually changes, and it
        /// forwards to the instance so subclasses can react by overriding the virtual method.
        /// </summary>
        static void OnIsInternalGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GpsLinkAvatar) d).OnIsInternalGpsChanged(e);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsInternalGps property.
        /// </summary>
        protected virtual void OnIsInternalGpsChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Identifies the ShowConnectionName dependency property
        /// </summary>
        public static readonly DependencyProperty ShowConnectionNameProperty = DependencyProperty.Register(
            "ShowConnectionName", typeof (bool), typeof (GpsLinkAvatar), new FrameworkPropertyMetadata(false, OnShowConnectionNameChanged));

        /// <summary>
        /// Fires only on an actual change of ShowConnectionName, so setting the same value twice
        /// raises nothing.
        /// </summary>
        static void OnShowConnectionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GpsLinkAvatar) d).OnShowConnectionNameChanged(e);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ShowConnectionName property.
        /// </summary>
        protected virtual void OnShowConnectionNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Is the GPS an internal one?
        /// </summary>
        public bool IsInternalGps
        {
            // The unboxing cast cannot fail, because the property is registered as bool with a
            // default of false.
            get { return (bool) GetValue(IsInternalGpsProperty); }
            set { SetValue(IsInternalGpsProperty, value); }
        }

        /// <summary>
        /// Allows the user to switch between synonyms and  the connection name
        /// </summary>
        public bool ShowConnectionName
        {
            get { return (bool) GetValue(ShowConnectionNameProperty); }
            set { SetValue(ShowConnectionNameProperty, value); }
        }

        /// <summary>
        /// InitializeComponent must run first so that the named elements from the XAML
        /// (InternalGPSAvatar, GPSAvatar) exist before anything touches them.
        /// </summary>
        public GpsLinkAvatar()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Kept because a XAML event hookup may name it; clicking the avatar does nothing here.
        /// </summary>
        private void GPSAvatar_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
        }
    }
}
