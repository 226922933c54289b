/*
 * User control whose four dependency properties hold a selection flag, a selection brush, an
 * integer thickness and a serial number string. Markup can bind to them. The code-behind keeps no
 * other state, registers no callbacks and only stores the values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared.Icons.MagArray
{
    public partial class MagModuleIcon : UserControl
    {
        /// <summary>
        /// False by default, with no change callback attached.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(MagModuleIcon),
        new PropertyMetadata(default(bool)));

        /// <summary>
        /// Null by default, so nothing is drawn from it until a brush is supplied.
        /// </summary>
        public static readonly DependencyProperty IsSelectedBrushProperty =
        DependencyProperty.Register("IsSelectedBrush", typeof(Brush), typeof(MagModuleIcon),
        new PropertyMetadata(default(Brush)));

        /// <summary>
        /// The default 0 must stay an int, because the registered type is int and a mismatched
        /// default throws during registration.
        /// </summary>
        public static readonly DependencyProperty IsSelectedBrushThicknessProperty =
        DependencyProperty.Register("IsSelectedBrushThickness", typeof(int), typeof(MagModuleIcon),
        new PropertyMetadata(0));

        /// <summary>
        /// Null by default, so readers must allow for an unset serial number.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty =
        DependencyProperty.Register("SerialNumber", typeof(string), typeof(MagModuleIcon),
        new PropertyMetadata(null));

        public MagModuleIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue. Bindings bypass them, so any added
        /// logic belongs in a property-changed callback instead.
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

        public string SerialNumber
        {
            get { return (string)GetValue(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }
    }
}
