/*
 * A WPF dialog for editing one analysis series: its pen color, its offset, and the despike and
 * smoothing parameters used to filter it. Assigning Series pushes the series' offset into both the
 * offset editor and the offset viewer and copies its derived flag. When the dialog loads, it
 * decides whether the viewer is shown and puts focus in the series-name text box. The OK handler
 * corrects out-of-range numbers, writes the editor's offset back onto the series, and closes the
 * dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.Validation;

namespace ELREVEX.Views.Analysis;

/// <summary>
/// Interaction logic for ChangeSeriesDialog.xaml
/// </summary>
public partial class ChangeSeriesDialog : IValidationControl
{
    public ChangeSeriesDialog()
    {
        InitializeComponent();
        // The dialog is its own data context, so the XAML binds directly to the dependency
        // properties declared below.
        DataContext = this;
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Computed once at load and not kept in sync afterwards. Because HasOffset defaults to
        // true, a non-derived series shows the viewer unless the caller set HasOffset to false
        // before the dialog loaded.
        ShowOffsetViewer = HasOffset && !IsDerived;
        // ContextIdle priority makes the focus and select-all run after pending higher-priority
        // dispatcher work, such as layout, has finished.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            SeriesNameTB.Focus();
            SeriesNameTB.SelectAll();
        }), DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// Series to be changed
    /// </summary>
    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
        nameof(Series), typeof(AnalysisSeries), typeof(ChangeSeriesDialog), new PropertyMetadata(null, OnSeriesChanged));

    public AnalysisSeries Series
    {
        get { return (AnalysisSeries)GetValue(SeriesProperty); }
        set { SetValue(SeriesProperty, value); }
    }

    /// <summary>
    /// Called when the Series property changed. Establishes values for the associated GUI parameters.
    /// </summary>
    /// <param name="d">The target object if this is an instance method handler.</param>
    /// <param name="e">The property change details.</param>
    private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Forwards the static dependency-property callback to the instance that owns the changed
        // value.
        if (d is ChangeSeriesDialog dialog)
        {
            dialog.OnSeriesChanged(e.NewValue, e.OldValue);
        }
    }

    /// <summary>
    /// Reads Series rather than newValue, so Series must not be set to null: its Offset is read
    /// without a check.
    /// </summary>
    private void OnSeriesChanged(object newValue, object oldValue)
    {
        // A series without an offset leaves the editor and viewer with whatever they already held.
        if (Series.Offset != null)
        {
            OffsetEditor.SetOffset(Series.Offset);
            OffsetViewer.SetOffset(Series.Offset);
        }

        // Copied every time Series is assigned, so it runs before OnLoaded computes
        // ShowOffsetViewer.
        IsDerived = Series.IsDerived;
    }

    public static readonly DependencyProperty IsDerivedProperty = DependencyProperty.Register(
        nameof(IsDerived), typeof(bool), typeof(ChangeSeriesDialog), new PropertyMetadata(false));

    public bool IsDerived
    {
        get { return (bool)GetValue(IsDerivedProperty); }
        set { SetValue(IsDerivedProperty, value); }
    }

    public static readonly DependencyProperty HasFilterParametersProperty = DependencyProperty.Register(
        nameof(HasFilterParameters), typeof(bool), typeof(ChangeSeriesDialog), new PropertyMetadata(false));

    public bool HasFilterParameters
    {
        get { return (bool)GetValue(HasFilterParametersProperty); }
        set { SetValue(HasFilterParametersProperty, value); }
    }

    /// <summary>
    /// Defaults to Collapsed and is not changed anywhere in this class.
    /// </summary>
    public static readonly DependencyProperty DerivationVisibilityProperty = DependencyProperty.Register(
        nameof(DerivationVisibility), typeof(Visibility), typeof(ChangeSeriesDialog), new PropertyMetadata(Visibility.Collapsed));

    public Visibility DerivationVisibility
    {
        get { return (Visibility)GetValue(DerivationVisibilityProperty); }
        set { SetValue(DerivationVisibilityProperty, value); }
    }

    /// <summary>
    /// Defaults to true. The change callback has an empty body, so changing this value has no
    /// effect beyond the stored value.
    /// </summary>
    public static readonly DependencyProperty HasOffsetProperty = DependencyProperty.Register(
        nameof(HasOffset), typeof(bool), typeof(ChangeSeriesDialog), new PropertyMetadata(true, HasOffsetPropertyChangedCallback));

    private static void HasOffsetPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    public bool HasOffset
    {
        get { return (bool)GetValue(HasOffsetProperty); }
        set { SetValue(HasOffsetProperty, value); }
    }

    /// <summary>
    /// The defaults, Window 11 and Order 2, already pass the Savitzky check in the OK handler,
    /// because 2 is less than 11 − 2 = 9.
    /// </summary>
    public static readonly DependencyProperty WindowProperty = DependencyProperty.Register(
        nameof(Window), typeof(int), typeof(ChangeSeriesDialog), new PropertyMetadata(11));

    /// <summary>
    /// Window size to be used for filtering this series
    /// </summary>
    public int Window
    {
        get { return (int)GetValue(WindowProperty); }
        set { SetValue(WindowProperty, value); }
    }

    public static readonly DependencyProperty OrderProperty = DependencyProperty.Register(
        nameof(Order), typeof(int), typeof(ChangeSeriesDialog), new PropertyMetadata(2));

    /// <summary>
    /// Polynomial order to be used for filtering this series
    /// </summary>
    public int Order
    {
        get { return (int)GetValue(OrderProperty); }
        set { SetValue(OrderProperty, value); }
    }

    public static readonly DependencyProperty DespikeWindowProperty = DependencyProperty.Register(
        nameof(DespikeWindow), typeof(int), typeof(ChangeSeriesDialog), new PropertyMetadata(3));

    public int DespikeWindow
    {
        get { return (int)GetValue(DespikeWindowProperty); }
        set { SetValue(DespikeWindowProperty, value); }
    }

    public static readonly DependencyProperty DespikeThresholdProperty = DependencyProperty.Register(
        nameof(DespikeThreshold), typeof(double), typeof(ChangeSeriesDialog), new PropertyMetadata(50.0));

    public double DespikeThreshold
    {
        get { return (double)GetValue(DespikeThresholdProperty); }
        set { SetValue(DespikeThresholdProperty, value); }
    }


    public static readonly DependencyProperty ShowOffsetViewerProperty = DependencyProperty.Register(
        nameof(ShowOffsetViewer), typeof(bool), typeof(ChangeSeriesDialog), new PropertyMetadata(false));

    public bool ShowOffsetViewer
    {
        get { return (bool)GetValue(ShowOffsetViewerProperty); }
        set { SetValue(ShowOffsetViewerProperty, value); }
    }


    public static readonly DependencyProperty WantDespikeProperty = DependencyProperty.Register(
        nameof(WantDespike), typeof(bool), typeof(ChangeSeriesDialog), new PropertyMetadata(true));

    public bool WantDespike
    {
        get { return (bool)GetValue(WantDespikeProperty); }
        set { SetValue(WantDespikeProperty, value); }
    }


    public static readonly DependencyProperty WantSmoothingProperty = DependencyProperty.Register(
        nameof(WantSmoothing), typeof(bool), typeof(ChangeSeriesDialog), new PropertyMetadata(true));

    public bool WantSmoothing
    {
        get { return (bool)GetValue(WantSmoothingProperty); }
        set { SetValue(WantSmoothingProperty, value); }
    }


    private void ColorButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The picker starts at blue and is then preselected with the series' current color.
        ColorPickerDialog dialog = new(Colors.Blue);
        dialog.SetSelectedColor(Series.PenColor);

        if (dialog.ShowDialog() == true)
        {
            // The series color changes as soon as the picker is confirmed, so cancelling this
            // dialog afterwards does not restore the old color.
            Series.PenColor = dialog.SelectedColor;
            ColorSwatch.Fill = Series.PenBrush;
        }
    }
    
    /// <summary>
    /// Set only in the OK handler, from the interpolate radio button.
    /// </summary>
    public bool WantSpikeSamplesInterpolated { get; set; }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The despike window is raised to at least 3, and a negative threshold has its sign
        // flipped. Both corrections are silent, unlike the window and order checks below, which
        // tell the user.
        DespikeWindow = Math.Max(3, DespikeWindow);
        DespikeThreshold = Math.Abs(DespikeThreshold);
        WantSpikeSamplesInterpolated = InterpSpikeRB.IsChecked == true;
        
        // The offset is written back before the smoothing values are checked, so the series is
        // updated even when those values are corrected.
        Series.Offset = OffsetEditor.GetOffset();

        if (Window < 3)
        {
            User.Tell("Window size must be at least 3. Using 3", false);
            Window = 3;
        }

        // A Savitzky method is detected by a substring of the selected item's ToString text. Any
        // other method skips the order checks.
        if (SmoothingMethodCB.SelectedItem?.ToString()?.Contains("Savitzky") == true)
        {
            if (Order < 1)
            {
                User.Tell("Order must be at least 1. Using 1.", false);
                Order = 1;
            }

            // Example: Order 5 and Window 5 gives 5 ≥ 3, so Window becomes 7. With the defaults,
            // Order 2 and Window 11, the test 2 ≥ 9 is false and nothing changes.
            if (Order >= Window - 2)
            {
                User.Tell($"Window must be at least 2 larger than the Order. Using {Order + 2} for the window size.",
                    false);
                Window = Order + 2;
            }
        }


        // Setting DialogResult to true closes the modal dialog, and ShowDialog then returns true
        // to the caller.
        DialogResult = true;
    }

    /// <summary>
    /// A plain auto-property. Nothing in this class sets it.
    /// </summary>
    public bool HasErrors { get; set; }

    /// <summary>
    /// Passes straight through to the offset editor, which owns the slot list.
    /// </summary>
    public List<Slot> Slots
    {
        get { return OffsetEditor.Slots; }
        set { OffsetEditor.Slots = value; }
    }

    /// <summary>
    /// Returns the editor's current contents, which may differ from Series.Offset until OK is
    /// pressed.
    /// </summary>
    public Offset3D GetOffset() => OffsetEditor.GetOffset();


    public static readonly DependencyProperty SmoothingOrderVisibilityProperty = DependencyProperty.Register(
        nameof(SmoothingOrderVisibility), typeof(Visibility), typeof(ChangeSeriesDialog), new PropertyMetadata(Visibility.Visible));

    public Visibility SmoothingOrderVisibility
    {
        get { return (Visibility)GetValue(SmoothingOrderVisibilityProperty); }
        set { SetValue(SmoothingOrderVisibilityProperty, value); }
    }

    private void SmoothingMethodCB_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ComboBoxItem cbi = SmoothingMethodCB.SelectedItem as ComboBoxItem;
        if (cbi != null)
        {
            // An exact match on "Moving Average" hides the order control. Hidden, unlike
            // Collapsed, keeps its layout space. Items that are not a ComboBoxItem leave the
            // visibility unchanged.
            SmoothingOrderVisibility = cbi.Content.ToString() == "Moving Average" ? Visibility.Hidden : Visibility.Visible;
        }
    }
}
