/*
 * A WPF user control that draws a labelled dimension line and exposes two dependency properties.
 * Arrow chooses which of the two arrowheads defined in the XAML (TopArrow, BottomArrow) are shown,
 * and Text is copied into DimensionLabel. Each property routes its static change callback to a
 * virtual instance method, so subclasses can override the reaction.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.MagPlot
{
    public partial class DimensionLine : UserControl
    {
        public enum ArrowDirection
        {
            Up,
            Down,
            Both,
            None
        }

        #region Arrow

        /// <summary>
        /// The callback runs only when the effective value changes, so while Arrow stays at its
        /// default of Both nothing here runs and both arrows keep whatever visibility the XAML
        /// gives them.
        /// </summary>
        public static readonly DependencyProperty ArrowProperty =
            DependencyProperty.Register(
            "Arrow",
            typeof(ArrowDirection),
            typeof(DimensionLine),
            new FrameworkPropertyMetadata(
             ArrowDirection.Both,
            OnArrowChanged));

        public DimensionLine.ArrowDirection Arrow
        {
            get { return (ArrowDirection)GetValue(ArrowProperty); }
            set { SetValue(ArrowProperty, value); }
        }

        private static void OnArrowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DimensionLine)d).OnArrowChanged(e);
        }

        /// <summary>
        /// Uses e.NewValue rather than reading Arrow again; a subclass overriding this must call
        /// base to keep the arrows in step.
        /// </summary>
        protected virtual void OnArrowChanged(DependencyPropertyChangedEventArgs e)
        {
            SetArrowDirection((ArrowDirection) e.NewValue);
        }

        private void SetArrowDirection(ArrowDirection arrowDirection)
        {
            // Collapsed removes a hidden arrow from layout instead of reserving its space; a value
            // outside the four named members matches no case and leaves both arrows as they were.
            switch (arrowDirection)
            {
                case ArrowDirection.Both:
                    TopArrow.Visibility = Visibility.Visible;
                    BottomArrow.Visibility = Visibility.Visible;
                    break;

                case ArrowDirection.Up:
                    TopArrow.Visibility = Visibility.Visible;
                    BottomArrow.Visibility = Visibility.Collapsed;
                    break;

                case ArrowDirection.Down:
                    TopArrow.Visibility = Visibility.Collapsed;
                    BottomArrow.Visibility = Visibility.Visible;
                    break;

                case ArrowDirection.None:
                    TopArrow.Visibility = Visibility.Collapsed;
                    BottomArrow.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        #endregion Arrow

        #region Text

        /// <summary>
        /// With the default of an empty string the change callback never fires, so DimensionLabel
        /// keeps its XAML text until Text is set to something else.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(DimensionLine),
            new FrameworkPropertyMetadata(
             string.Empty,
            OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DimensionLine)d).OnTextChanged(e);
        }

        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
            DimensionLabel.Text = Text;
        }

        #endregion Text

        public DimensionLine()
        {
            InitializeComponent();
        }
    }
}
