/*
 * Code-behind for an editor control that exposes an Orientation dependency property, which
 * defaults to horizontal, and gives typed access to its data context as a LocationVm.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Location
{
    public partial class LatLonEditor
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(LatLonEditor),
                new PropertyMetadata(Orientation.Horizontal));

        public LatLonEditor()
        {
            InitializeComponent();
        }

        public LocationVm ViewModel
        {
            // The hard cast throws if the data context holds another type; a null data context
            // yields null.
            get => (LocationVm) DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Gets or sets the orientation of the contents. Only horizontal and
        /// vertical orientation are supported.
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }
}
