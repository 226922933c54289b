/*
 * Wraps a GeoPlotGridRenderer built over GridHolder and pushes the model's projection, the Angle
 * and the style name into it. The style name is only stored until Draw, which applies it and the
 * current projection before drawing. Style changes therefore take effect on the next Draw.
 */
using System.Windows;
using System.Windows.Controls;
namespace ELREVEX.Views.GPS.GeoPlot;

public partial class GeoPlotGrid : UserControl
{
	protected string StyleName;

	public GeoPlotGrid()
	{
		InitializeComponent();

		Renderer = new GeoPlotGridRenderer(GridHolder);
	}


	public void SetRenderStyle(string styleName = "Normal")
	{
		StyleName = styleName;
	}

	private IGeoPlotPresentationModel _model;

	public IGeoPlotPresentationModel Model
	{
		get => _model;
		set
		{
			_model = value;
			// A null value passes a null projection, in the same way as Draw does.
			Renderer.Projection = _model?.Projection;
		}
	}

	public static readonly DependencyProperty AngleProperty =
		DependencyProperty.Register(
			name: nameof(Angle), 
			propertyType: typeof(double), 
			ownerType: typeof(GeoPlotGrid),
			typeMetadata: new FrameworkPropertyMetadata(
				defaultValue: 0.0,
				propertyChangedCallback: OnAngleChanged));

	public double Angle
	{
		get => (double)GetValue(AngleProperty);
		set => SetValue(AngleProperty, value);
	}

	private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var source = (GeoPlotGrid)d;
		var oldValue = (double)e.OldValue;
		var newValue = source.Angle;
		source.OnAngleChanged(oldValue, newValue);
	}

	/// <summary>
	/// The null check covers Angle changes that arrive before the constructor assigns Renderer,
	/// such as a value set from markup during InitializeComponent.
	/// </summary>
	protected virtual void OnAngleChanged(double oldAngle, double newAngle)
	{
		if (Renderer != null)
		{
			Renderer.Angle = newAngle;
		}
	}

	public IGeoPlotRenderer Renderer { get; set; }

	/// <summary>
	/// Needs Renderer to be set. A null Model is allowed and passes a null projection.
	/// </summary>
	public void Draw()
	{
		Renderer.SetStyle(StyleName);
		Renderer.Projection = Model?.Projection;
		Renderer.Draw();
	}

	public void Clear()
	{
		Renderer.Clear();
	}
}
