/*
 * Code-behind for a WPF panel that works on a geo plot through an IGeoPlotPresentationModel held
 * as its DataContext. Assigning Model sets the DataContext and then shows or hides the layback
 * panel from the model's structure. Because of that, the model must be set before UpdateStructure
 * is called on its own. Button handlers pass their work straight to the model, and the ToolIndex
 * dependency property forwards each change to an overridable hook.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
namespace ELREVEX.Views.GPS.GeoPlot;

public partial class GeoPlotControlPanelView : UserControl, IGeoPlotControlPanelView
{
	public GeoPlotControlPanelView(ISurvey survey)
	{
		this.survey = survey;
		InitializeComponent();
	}
	/// <summary>
	/// The getter casts DataContext, so it throws if the DataContext holds another type and returns
	/// null when none is set.
	/// </summary>
	public IGeoPlotPresentationModel Model
	{
		set
		{ DataContext = value; UpdateStructure(); }
		get { return (IGeoPlotPresentationModel)DataContext; }
	}

	/// <summary>
	/// Reads Model.Mag.Structure, so a model with its magnetics structure in place must already be
	/// assigned.
	/// </summary>
	public void UpdateStructure()
	{
		LaybackPanel.Visibility = Model.Mag.Structure.HasAuv ?
			Visibility.Collapsed : Visibility.Visible;
	}

	private readonly ISurvey survey;

	private void ResetAllButton_Click(object sender, RoutedEventArgs e)
	{
		Model.RefreshCacheWithWholeSurvey();
	}
	public int ToolIndex
	{
		get => (int)GetValue(ToolIndexProperty);
		set => SetValue(ToolIndexProperty, value);
	}

	public static readonly DependencyProperty ToolIndexProperty =
		DependencyProperty.Register(
			name: nameof(ToolIndex),
			propertyType: typeof(int),
			ownerType: typeof(GeoPlotControlPanelView),
			typeMetadata: new FrameworkPropertyMetadata(defaultValue: 0, propertyChangedCallback: OnToolIndexChanged));

	private static void OnToolIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var source = (GeoPlotControlPanelView)d;
		var oldValue = (int)e.OldValue;
		var newValue = source.ToolIndex;
		source.OnToolIndexChanged(oldValue, newValue);
	}
	protected virtual void OnToolIndexChanged(int oldToolIndex, int newToolIndex)
	{ }

	private void HelpButton_OnClick(object sender, RoutedEventArgs e)
	{
		var helpScreen = new HelpScreen();
		helpScreen.Show();
	}

	/// <summary>
	/// The wait cursor shows only while the model builds the surface plot, and then the previous
	/// cursor comes back.
	/// </summary>
	private void SurfacePlotButton_OnClick(object sender, RoutedEventArgs e)
	{
		var saveCursor = Cursor;
		Cursor = Cursors.Wait;
		Model.CreateSurfacePlot();
		Cursor = saveCursor;
	}

	private void ToolComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
	{

	}
}
