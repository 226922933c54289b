/*
 * Hosts the grid dialog as a thin shell over GuideGridDialogViewModel. Every grid property here
 * reads and writes the view-model held in DataContext, so callers can preload values through
 * GuideGridArgs and read them back after the dialog closes. The Set button validates the
 * view-model, marks the dialog not cancelled, sets DialogResult only when shown modally, and then
 * runs CreateCommand. Cancel, or any other close, leaves IsCancelled true, and closing runs the
 * view-model's ClosedCommand when one is present.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure;
using ELREVEX.Views.Validation;

namespace ELREVEX.Views.GPS;

/// <summary>
/// Interaction logic for GuideGridDialog.xaml
/// </summary>
public partial class GuideGridDialog : Window, IValidationControl
{
    #region Properties
    /// <summary>
    /// Kept as DataContext so XAML bindings and these proxy properties share one instance; reads
    /// give null when DataContext holds another type.
    /// </summary>
    public GuideGridDialogViewModel ViewModel
    {
        get => DataContext as GuideGridDialogViewModel;
        set => DataContext = value;
    }

    public bool HasErrors { get; set; }
    /// <summary>
    /// Starts true so that a close by any route other than a valid Set counts as cancelled.
    /// </summary>
    public bool IsCancelled { get; set; } = true;
    #endregion

    #region Con(de)structors
    public GuideGridDialog ( GuideGridDialogViewModel viewModel )
    {
        InitializeComponent();

        ViewModel = viewModel;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Moves focus to the clicked button so a text box using WPF's default LostFocus update commits
    /// its text, then validates and stops with a message box while errors remain.
    /// </summary>
    private void SetButton_OnClick ( object sender, RoutedEventArgs e )
    {
        (sender as System.Windows.Controls.Button)?.Focus();

        ViewModel.Validate();

        if ( ViewModel.HasErrors )
        {
            MessageBox.Show("Please correct errors", "Validation Error");
            return;
        }

        IsCancelled = false;

        // DialogResult can only be set on a window opened with ShowDialog; setting it on a
        // modeless window throws, hence the modal check.
        if ( ComponentDispatcher.IsThreadModal )
            DialogResult = true;

        ViewModel.CreateCommand.Execute(null);
    }

    private void CancelButton_OnClick ( object sender, RoutedEventArgs e )
    {
        if ( ComponentDispatcher.IsThreadModal )
            DialogResult = false;

        IsCancelled = true;

        Close();
    }
    #endregion

    /// <summary>
    /// Each read builds a fresh args object from the current view-model values; the end point is
    /// not part of it.
    /// </summary>
    public GuideGridArgs GuideGridArgs
    {
        get
        {
            return new GuideGridArgs
            {
                Name = GridName,
                LineSpacing = LineSpacing,
                TieSpacing = TieSpacing,
                Start = Start,
                Bearing = Bearing,
                Width = GridWidth,
                Height = GridHeight
            };
        }
        set
        {
            // A null value leaves every field as it was.
            if ( value == null )
                return;

            GridName = value.Name;
            LineSpacing = value.LineSpacing;
            TieSpacing = value.TieSpacing;
            Start = value.Start;
            Bearing = value.Bearing;
            GridWidth = value.Width;
            GridHeight = value.Height;

            // Update the count related properties based on the width and height properties.
            LineCount = GuideGridDialogViewModel.CountFor(GridWidth, LineSpacing);
            TieCount = GuideGridDialogViewModel.CountFor(GridHeight, TieSpacing);
        }
    }

    public string GridName
    {
        get => ViewModel.GridName;
        set => ViewModel.GridName = value;
    }

    public GeoPoint End
    {
        get => ViewModel.EndLocation.ToGeoPoint();
        set => ViewModel.EndLocation.FromGeoPoint ( value );
    }

    /// <summary>
    /// Start and End go through the view-model's location editors, so reads reflect whatever is
    /// currently entered there.
    /// </summary>
    public GeoPoint Start
    {
        get => ViewModel.StartLocation.ToGeoPoint();
        set => ViewModel.StartLocation.FromGeoPoint ( value );
    }

    public double Bearing
    {
        get => ViewModel.Bearing;
        set => ViewModel.Bearing = value;
    }

    public double LineSpacing
    {
        get => ViewModel.LineSpacing;
        set => ViewModel.LineSpacing = value;
    }

    public double TieSpacing
    {
        get => ViewModel.TieSpacing;
        set => ViewModel.TieSpacing = value;
    }

    public int LineCount
    {
        get => ViewModel.LineCount;
        set => ViewModel.LineCount = value;
    }

    public int TieCount
    {
        get => ViewModel.TieCount;
        set => ViewModel.TieCount = value;
    }

    public double GridWidth
    {
        get => ViewModel.GridWidth;
        set => ViewModel.GridWidth = value;
    }

    public double GridHeight
    {
        get => ViewModel.GridHeight;
        set => ViewModel.GridHeight = value;
    }

    /// <summary>
    /// Runs after the base close handling; the null checks allow for a DataContext that is not a
    /// GuideGridDialogViewModel, or a view-model without a ClosedCommand.
    /// </summary>
    protected override void OnClosed ( EventArgs e )
    {
        base.OnClosed(e);

        ViewModel?.ClosedCommand?.Execute(null);
    }
}
