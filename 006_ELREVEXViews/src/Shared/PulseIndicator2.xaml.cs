/*
 * Pulse turns a rotate transform defined in the markup forward by ten degrees on each call, so the
 * control spins one step per event. EventCount is an integer dependency property, and its change
 * hook is an empty virtual method that subclasses can override.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for PulseIndicator2.xaml
    /// </summary>
    public partial class PulseIndicator2 : UserControl
    {
        public PulseIndicator2()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty EventCountProperty = DependencyProperty.Register(
            name: nameof(EventCount),
            propertyType: typeof(int),
            ownerType: typeof(PulseIndicator2),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: 0,
                flags: FrameworkPropertyMetadataOptions.None,
                propertyChangedCallback: OnEventCountChanged
            )
        );

        public int EventCount
        {
            get => (int)GetValue(EventCountProperty);
            set => SetValue(EventCountProperty, value);
        }

        private static void OnEventCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((PulseIndicator2)d).OnEventCountChanged(e);
        protected virtual void OnEventCountChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public void Pulse()
        {
            // Once the angle is within one degree of a full turn, it restarts at 10. For example,
            // from 0 the angle goes 10, 20, and so on up to 360; the next call sees a gap of 0 and
            // sets 10, so the angle stays between 10 and 360.
            if (360 - TheRotateTransform.Angle < 1.0)
            {
                TheRotateTransform.Angle = 10;
            }
            else
            {
                TheRotateTransform.Angle += 10;
            }
        }
    }
}
