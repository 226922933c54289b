/*
 * A label that expands and collapses its time and date text blocks when clicked. Each click also
 * raises the control's ZIndex within its panel.
 */
using ELREVEX.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for GapLabel.xaml
    /// </summary>
    public partial class GapLabel : UserControl
    {
        #region constructors
        public GapLabel()
        {
            InitializeComponent();
        }
        #endregion constructors

        /// <summary>
        /// The default is true, but no change callback fires for a default value, so the initial
        /// visibility of the text blocks comes from the XAML.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(GapLabel),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.None,
                OnIsExpandedChanged
            )
        );

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (GapLabel)d;
            item.OnIsExpandedChanged(e);
        }

        protected virtual void OnIsExpandedChanged(DependencyPropertyChangedEventArgs e)
        {
            if(IsExpanded)
            {
                // Collapsed, unlike Hidden, removes the blocks from layout, so the label shrinks
                // when closed.
                TimeLabelTextBlock.Visibility = Visibility.Visible;
                DateLabelTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                TimeLabelTextBlock.Visibility = Visibility.Collapsed;
                DateLabelTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UserControl_PreviewMouseUp();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_PreviewMouseUp()
        {
            // Toggling the property runs OnIsExpandedChanged, which switches the text block
            // visibility.
            IsExpanded = !IsExpanded;
            
            int oldZIndex = Panel.GetZIndex(this);
            if (oldZIndex < double.MaxValue)
            {
                // Adding 20 on every click puts the most recently clicked label above its siblings
                // in the same panel.
                Panel.SetZIndex(this, oldZIndex + 20);
            }
        }
    }
}
