/*
 * User control with four dependency properties: selection state, selection brush, selection
 * thickness and a serial number string. Together they let markup bind both the selection look and
 * a label. The class registers no change callbacks and does nothing with these values beyond
 * storing them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared.Icons.MagArray
{
    public partial class AiONodeIcon : UserControl
    {
        /// <summary>
        /// Defaults to false, with no change callback, so toggling it runs no code here.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(AiONodeIcon),
        new PropertyMetadata(default(bool)));

        /// <summary>
        /// Defaults to null, the default for the reference type Brush.
        /// </summary>
        public static readonly DependencyProperty IsSelectedBrushProperty =
        DependencyProperty.Register("IsSelectedBrush", typeof(Brush), typeof(AiONodeIcon),
        new PropertyMetadata(default(Brush)));

        /// <summary>
        /// The default 0 is an int literal, matching the int type registered; a mismatched literal
        /// type would throw at registration.
        /// </summary>
        public static readonly DependencyProperty IsSelectedBrushThicknessProperty =
        DependencyProperty.Register("IsSelectedBrushThickness", typeof(int), typeof(AiONodeIcon),
        new PropertyMetadata(0));

        /// <summary>
        /// Defaults to null, so an unset serial number reads back as null, not an empty string.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty =
        DependencyProperty.Register("SerialNumber", typeof(string), typeof(AiONodeIcon),
        new PropertyMetadata(null));

        public AiONodeIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and styles write through SetValue directly, so code added to these wrappers
        /// would not run for them.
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
