using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Views.MagPlot.Tools;
using Unity;

namespace ELREVEX.Views.MagView;

/// <summary>
/// The mag panel: main reading, depth and altitude of the magnetometer, shown in the MagRegion and in the setup wizard.
/// </summary>
public partial class MainMagPanel : UserControl, IMagView
{
	public MainMagPanel()
	{
		InitializeComponent();
		SetDistanceIndicatorThresholds();
	}

	public IMagPresenter Model
	{
		get => DataContext as IMagPresenter;
		set => DataContext = value;
	}

	public IUnityContainer Container { get; set; }

	/// <summary>
	/// The setup wizard shows the test sampling button.
	/// </summary>
	public bool ShowTestSamplingButton
	{
		get => TestSamplingButton.Visibility == Visibility.Visible;
		set => TestSamplingButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
	}

	public void DataPulse()
	{
		PulseIndicator.Pulse();
	}

	private void SelectToolButton_Click(object sender, RoutedEventArgs e) => Model.SelectTool(new MultiTool());

	private void ZoomToolButton_Click(object sender, RoutedEventArgs e) => Model.SelectTool(new ZoomTool());

	private void LineMarkerToolButton_Click(object sender, RoutedEventArgs e) => Model.SelectTool(new LineMarkerTool());

	private void AnalysisToolButton_Click(object sender, RoutedEventArgs e) => Model.SelectTool(new AnalysisTool());

	public void SetDistanceIndicatorThresholds()
	{
		DepthIndicator.GoodThreshold = AppSettings.SensorThresholdDepthGood;
		DepthIndicator.BadThreshold = AppSettings.SensorThresholdDepthBad;
		AltitudeIndicator.GoodThreshold = AppSettings.SensorThresholdAltitudeGood;
		AltitudeIndicator.BadThreshold = AppSettings.SensorThresholdAltitudeBad;
	}
}
