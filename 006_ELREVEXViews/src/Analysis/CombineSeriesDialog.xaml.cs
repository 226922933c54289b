/*
 * Code-behind for a WPF dialog that gathers the settings for combining analysis series: the
 * combine operator, despike and smoothing parameters, a scale and offset adjustment, the pen color
 * and a 3D offset. The dialog is its own DataContext, so the XAML binds straight to the dependency
 * properties declared here. The caller must set Series and Operands before the window loads,
 * because the Loaded handler reads both. Setting Series copies its Offset into the Offset
 * property, whose change callback pushes the value into the embedded OffsetEditor. On OK the
 * handler normalizes and validates the inputs, writes the edited offset back to Series, picks
 * Operator from the radio buttons and sets DialogResult; the caller then reads the properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model.Analysis;

using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;

namespace ELREVEX.Views.Analysis
{
    public partial class CombineSeriesDialog
    {
        /// <summary>
        /// The default is an empty string, so the first real assignment in the Loaded handler
        /// always counts as a change and runs the callback.
        /// </summary>
        public static readonly DependencyProperty SelectedFilterProperty = DependencyProperty.Register(
            "SelectedFilter", typeof(string), typeof(CombineSeriesDialog),
            new FrameworkPropertyMetadata("", OnSelectedFilterChanged));

        /// <summary>
        /// The default is null; the constructor fills in the list.
        /// </summary>
        public static readonly DependencyProperty FiltersProperty = DependencyProperty.Register(
            "Filters", typeof(List<string>), typeof(CombineSeriesDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty SmoothingOrderVisibilityProperty = DependencyProperty.Register(
            "SmoothingOrderVisibility", typeof(Visibility),
            typeof(CombineSeriesDialog), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The change callback copies the new offset into OffsetEditor.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            "Offset", typeof(Offset3D), typeof(CombineSeriesDialog),
            new PropertyMetadata(null, OnOffsetChanged));

        public static readonly DependencyProperty DerivationVisibilityProperty = DependencyProperty.Register(
            "DerivationVisibility", typeof(Visibility),
            typeof(CombineSeriesDialog), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// With the defaults Window 11 and Order 2, the Savitzky-Golay check on OK passes, since 2
        /// &lt; 11 - 2.
        /// </summary>
        public static readonly DependencyProperty WindowProperty = DependencyProperty.Register(
            "Window", typeof(int), typeof(CombineSeriesDialog), new PropertyMetadata(11));

        public static readonly DependencyProperty OrderProperty = DependencyProperty.Register(
            "Order", typeof(int), typeof(CombineSeriesDialog), new PropertyMetadata(2));

        /// <summary>
        /// A value below 3 is raised to 3 on OK.
        /// </summary>
        public static readonly DependencyProperty DespikeWindowProperty = DependencyProperty.Register(
            "DespikeWindow", typeof(int), typeof(CombineSeriesDialog), new PropertyMetadata(3));

        /// <summary>
        /// A negative threshold is made positive on OK.
        /// </summary>
        public static readonly DependencyProperty DespikeThresholdProperty = DependencyProperty.Register(
            "DespikeThreshold", typeof(double), typeof(CombineSeriesDialog), new PropertyMetadata(50d));

        public static readonly DependencyProperty WantDespikeProperty = DependencyProperty.Register(
            "WantDespike", typeof(bool), typeof(CombineSeriesDialog), new PropertyMetadata(true));

        public static readonly DependencyProperty WantSmoothingProperty = DependencyProperty.Register(
            "WantSmoothing", typeof(bool), typeof(CombineSeriesDialog), new PropertyMetadata(true));
        /// <summary>
        /// A plain CLR property that nothing binds to; it is filled from the filter editor's
        /// interpolate option when OK is pressed.
        /// </summary>
        public bool WantSpikeSamplesInterpolated { get; set; }

        public static readonly DependencyProperty IsDerivedProperty = DependencyProperty.Register(
            "IsDerived", typeof(bool), typeof(CombineSeriesDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty IsCombinedProperty = DependencyProperty.Register(
            "IsCombined", typeof(bool), typeof(CombineSeriesDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty CombineOperationVisibilityProperty = DependencyProperty.Register(
            "CombineOperationVisibility", typeof(Visibility),
            typeof(CombineSeriesDialog), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The change callback copies Offset and IsDerived from the new series.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            "Series", typeof(AnalysisSeries), typeof(CombineSeriesDialog),
            new PropertyMetadata(null, OnSeriesChanged));

        /// <summary>
        /// Multiplier 1 and Addend 0 leave the data unchanged, and OK resets them to these values
        /// when the adjustment section is unchecked.
        /// </summary>
        public static readonly DependencyProperty MultiplierProperty = DependencyProperty.Register(
            "Multiplier", typeof(double), typeof(CombineSeriesDialog), new PropertyMetadata(1.0));

        public static readonly DependencyProperty AddendProperty = DependencyProperty.Register(
            "Addend", typeof(double), typeof(CombineSeriesDialog), new PropertyMetadata(0.0));
        public CombineSeriesDialog()
        {
            InitializeComponent();

            // The order matters: the Loaded handler selects the first entry.
            Filters = new List<string> { "SavitzkyGolay", "Moving Average" };

            DataContext = this;
            Loaded += CombineSeriesDialog_Loaded;
        }

        private void CombineSeriesDialog_Loaded(object sender, RoutedEventArgs e)
        {
            IsDerived = Series.IsDerived;
            // The combine operation controls appear only when there is more than one operand.
            IsCombined = Operands.Count > 1;

            CombineOperationVisibility = IsCombined ? Visibility.Visible : Visibility.Collapsed;

            SelectedFilter = Filters[0];

            // ContextIdle runs after layout and data binding, so the text box exists and holds its
            // bound text when it is focused and selected.
            Dispatcher.BeginInvoke(() => {
                SeriesNameTB.Focus();
                SeriesNameTB.SelectAll();
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        public string SelectedFilter
        {
            get { return (string)GetValue(SelectedFilterProperty); }
            set { SetValue(SelectedFilterProperty, value); }
        }

        private static void OnSelectedFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CombineSeriesDialog)d).OnSelectedFilterChanged(e);
        }

        private void OnSelectedFilterChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any value other than "Moving Average", null included, shows the order field.
            SmoothingOrderVisibility = (e.NewValue as string) == "Moving Average" ? Visibility.Collapsed : Visibility.Visible;
        }

        public List<string> Filters
        {
            get { return (List<string>)GetValue(FiltersProperty); }
            set { SetValue(FiltersProperty, value); }
        }

        public Visibility SmoothingOrderVisibility
        {
            get { return (Visibility)GetValue(SmoothingOrderVisibilityProperty); }
            set { SetValue(SmoothingOrderVisibilityProperty, value); }
        }

        private void SmoothingMethodCB_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Applies the same rule as the property callback whenever the combo box selection
            // changes.
            SmoothingOrderVisibility = (SelectedFilter == "Moving Average") ? Visibility.Collapsed : Visibility.Visible;
        }

        public Offset3D Offset
        {
            get { return (Offset3D)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CombineSeriesDialog)d).OnOffsetChanged(e);
        }

        private void OnOffsetChanged(DependencyPropertyChangedEventArgs e)
        {
            OffsetEditor.SetOffset(Offset);
        }

        public Visibility DerivationVisibility
        {
            get { return (Visibility)GetValue(DerivationVisibilityProperty); }
            set { SetValue(DerivationVisibilityProperty, value); }
        }

        public int Window
        {
            get { return (int)GetValue(WindowProperty); }
            set { SetValue(WindowProperty, value); }
        }

        public int Order
        {
            get { return (int)GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }

        public int DespikeWindow
        {
            get { return (int)GetValue(DespikeWindowProperty); }
            set { SetValue(DespikeWindowProperty, value); }
        }

        public double DespikeThreshold
        {
            get { return (double)GetValue(DespikeThresholdProperty); }
            set { SetValue(DespikeThresholdProperty, value); }
        }

        public bool WantDespike
        {
            get { return (bool)GetValue(WantDespikeProperty); }
            set { SetValue(WantDespikeProperty, value); }
        }

        public bool WantSmoothing
        {
            get { return (bool)GetValue(WantSmoothingProperty); }
            set { SetValue(WantSmoothingProperty, value); }
        }

        /// <summary>
        /// Reads the editor's current values, so it includes any edits the user made after Offset
        /// was set.
        /// </summary>
        public Offset3D GetOffset()
        {
            return OffsetEditor.GetOffset();
        }

        /// <summary>
        /// Holds no state of its own and forwards to OffsetEditor.
        /// </summary>
        public List<Slot> Slots
        {
            get { return OffsetEditor.Slots; }
            set { OffsetEditor.Slots = value; }
        }

        public bool IsDerived
        {
            get { return (bool)GetValue(IsDerivedProperty); }
            set { SetValue(IsDerivedProperty, value); }
        }

        public bool IsCombined
        {
            get { return (bool)GetValue(IsCombinedProperty); }
            set { SetValue(IsCombinedProperty, value); }
        }

        public Visibility CombineOperationVisibility
        {
            get { return (Visibility)GetValue(CombineOperationVisibilityProperty); }
            set { SetValue(CombineOperationVisibilityProperty, value); }
        }

        public AnalysisSeries Series
        {
            get { return (AnalysisSeries)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CombineSeriesDialog)d).OnSeriesChanged(e);
        }

        private void OnSeriesChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            // Setting Offset runs OnOffsetChanged, so a new series also refreshes the offset
            // editor.
            Offset = Series.Offset;
            IsDerived = Series.IsDerived;
        }

        public double Multiplier
        {
            get { return (double)GetValue(MultiplierProperty); }
            set { SetValue(MultiplierProperty, value); }
        }

        public double Addend
        {
            get { return (double)GetValue(AddendProperty); }
            set { SetValue(AddendProperty, value); }
        }

        /// <summary>
        /// The caller supplies the list, and its count decides whether the combine controls appear.
        /// </summary>
        public List<AnalysisSeries> Operands { get; set; }
        /// <summary>
        /// After a successful OK it holds "Subtract", "Add", "Rss" or "Average"; otherwise it keeps
        /// its previous value.
        /// </summary>
        public string Operator { get; set; }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Example: a window of 1 becomes 3, and a threshold of -50 becomes 50.
            DespikeWindow = Math.Max(3, DespikeWindow);
            DespikeThreshold = Math.Abs(DespikeThreshold);

            // An indeterminate radio button counts as not checked.
            WantSpikeSamplesInterpolated = FilterEditor.InterpSpikeRB.IsChecked ?? false;

            // The offset is written here before the checks below, so Series.Offset is already
            // updated when a check fails and the dialog stays open.
            Series.Offset = OffsetEditor.GetOffset();

            if (DespikeWindow < 3)
            {
                User.Tell("Window size must be at least 3. ");
                return;
            }

            // Example: with Window 11, Order can be 1 to 8; Order 9 is rejected because 9 >= 11 -
            // 2.
            if (FilterEditor.SmoothingMethodCB.SelectedItem.ToString() == "SavitzkyGolay")
            {
                if (Order < 1)
                {
                    User.Tell("Order must be at least 1. ");
                    return;
                }

                if (Order >= Window - 2)
                {
                    User.Tell("Window must be at least 2 larger than the Order.");
                    return;
                }
            }

            // The comparison with false skips the indeterminate (null) state, so only an explicit
            // uncheck turns off smoothing and despiking.
            if (ShowSmoothingCB.IsChecked == false)
            {
                WantSmoothing = false;
                WantDespike = false;
            }

            if (ShowAdjustmentCB.IsChecked == false)
            {
                Addend = 0.0;
                Multiplier = 1.0;
            }

            Series.Offset = OffsetEditor.GetOffset();

            // The radio buttons are tested in this order and the first checked one sets Operator.
            // If none is checked, a message is shown and the dialog stays open.
            if (SubtractOpRB.IsChecked == true)
            {
                Operator = "Subtract";
            }
            else if (AddOpRB.IsChecked == true)
            {
                Operator = "Add";
            }
            else if (RssOpRB.IsChecked == true)
            {
                Operator = "Rss";
            }
            else if (AverageOpRB.IsChecked == true)
            {
                Operator = "Average";
            }
            else
            {
                User.ShowMessageBox("Please select an operation to combine the series.", "Combining Series Requires an Operation");
                return;
            }

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void ColorButton_OnClick(object? sender, RoutedEventArgs e)
        {
            // Blue is only the picker's starting color; the next line replaces it with the series'
            // current pen color.
            var dialog = new ColorPickerDialog(Colors.Blue);
            dialog.SetSelectedColor(Series.PenColor);
            if (dialog.ShowDialog() == true)
            {
                // The series color changes as soon as the picker is accepted, whether or not this
                // dialog is later confirmed, and the swatch is refreshed from the series brush.
                Series.PenColor = dialog.SelectedColor;
                ColorSwatch.Fill = Series.PenBrush;
            }
        }
    }
}
