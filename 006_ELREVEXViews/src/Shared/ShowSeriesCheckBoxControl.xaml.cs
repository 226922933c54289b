/*
 * A check box paired with a series path icon, used to toggle whether one series is shown. ShowPath
 * and PathBrush are dependency properties whose change callbacks push the new value into the named
 * inner controls. Text holds the label, and its change hook is empty. The inner CheckBox is
 * exposed directly so callers can attach to its own events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for ShowSeriesCheckBoxControl.xaml
    /// </summary>
    public partial class ShowSeriesCheckBoxControl : UserControl
    {
        public ShowSeriesCheckBoxControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the inner check box from the markup. Ticking it by hand does not write back to
        /// ShowPath from this code, so callers read its state or events here.
        /// </summary>
        public CheckBox CheckBox
        {
            get { return this.ShowCheckBox; }
        }

        public bool? ShowPath
        {
            // The getter casts to bool?, so a null value is read back as null.
            get => (bool?)GetValue(ShowPathProperty);
            set => SetValue(ShowPathProperty, value);
        }
        /// <summary>
        /// Nullable so the check box's indeterminate state can be carried. The default true is not
        /// reported as a change, so the callback does not run at construction, and the box shows
        /// whatever the markup gives it until ShowPath is first set.
        /// </summary>
        public static readonly DependencyProperty ShowPathProperty = DependencyProperty.Register(
            name: "ShowPath",
            propertyType: typeof(bool?),
            ownerType: typeof(ShowSeriesCheckBoxControl),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: true,
                propertyChangedCallback: OnShowPathChanged
            )
        );

        private static void OnShowPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ShowSeriesCheckBoxControl)d).OnShowPathChanged(e);
        protected virtual void OnShowPathChanged(DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the value actually changes, so setting ShowPath to its current value
            // again will not re-tick a box that the user has since changed.
            this.ShowCheckBox.IsChecked = this.ShowPath;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            name: "Text",
            propertyType: typeof(string),
            ownerType: typeof(ShowSeriesCheckBoxControl),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: "",
                propertyChangedCallback: OnTextChanged
            )
        );

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ShowSeriesCheckBoxControl)d).OnTextChanged(e);
        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Brush PathBrush
        {
            get => (Brush)GetValue(PathBrushProperty);
            set => SetValue(PathBrushProperty, value);
        }
        /// <summary>
        /// Registered under the name "PathBrush" to match the CLR wrapper; XAML bindings
        /// resolve through the registered name.
        /// </summary>
        public static readonly DependencyProperty PathBrushProperty = DependencyProperty.Register(
            name: "PathBrush",
            propertyType: typeof(Brush),
            ownerType: typeof(ShowSeriesCheckBoxControl),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: Brushes.Black,
                propertyChangedCallback: OnPathBrushChanged
            )
        );
        private static void OnPathBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ShowSeriesCheckBoxControl)d).OnPathBrushChanged(e);
        protected virtual void OnPathBrushChanged(DependencyPropertyChangedEventArgs e)
        {
            // Forwards the new brush, null included, to the icon's own PathBrush. The Black
            // default is never pushed through here, so the icon keeps its own default until
            // PathBrush is first set.
            this.SeriesPathIcon.PathBrush = (Brush)e.NewValue;
        }
    }
}
