/*
 * User control exposing three dependency properties: a selection flag, a brush and an integer
 * thickness. Markup can bind or style them. The code-behind only stores these values and never
 * reads them itself, so any visual effect depends on the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared.Icons.MagArray
{
    public partial class AccModuleIcon : UserControl
    {
        /// <summary>
        /// Defaults to false. No change callback is registered, so setting it runs no code in this
        /// class.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(AccModuleIcon),
        new PropertyMetadata(default(bool)));

        /// <summary>
        /// Defaults to null, because Brush is a reference type.
        /// </summary>
        public static readonly DependencyProperty IsSelectedBrushProperty =
        DependencyProperty.Register("IsSelectedBrush", typeof(Brush), typeof(AccModuleIcon),
        new PropertyMetadata(default(Brush)));

        /// <summary>
        /// The default value 0 is a boxed int, which matches the registered type; a double literal
        /// here would make registration throw.
        /// </summary>
        public static readonly DependencyProperty IsSelectedBrushThicknessProperty =
        DependencyProperty.Register("IsSelectedBrushThickness", typeof(int), typeof(AccModuleIcon),
        new PropertyMetadata(0));

        public AccModuleIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue. Bindings and styles set the value
        /// without going through them, so logic added here would be skipped in those cases.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Brush IsSelectedBrush
        {
            get { return (Brush)GetValue(IsSelectedBrushProperty); }
            set { SetValue(IsSelectedBrushProperty, value); }
        }

        public int IsSelectedBrushThickness
        {
            get { return (int)GetValue(IsSelectedBrushThicknessProperty); }
            set { SetValue(IsSelectedBrushThicknessProperty, value); }
        }
    }
}
