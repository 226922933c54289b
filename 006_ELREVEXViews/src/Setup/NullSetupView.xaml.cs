using System.Windows.Controls;

namespace ELREVEX.Views.Setup;

/// <summary>
/// Present at sites that have no meaningful use for a
/// SetupView (like in TestBOB as presently built).
/// </summary>
public partial class NullSetupView : UserControl, ISetupView
{
  #region Construction and destruction ======================================

  public NullSetupView()
  {
    InitializeComponent();
  }

  #endregion

  /// <summary>
  /// Both holders are the same empty grid, so anything placed in either ends up in one panel.
  /// </summary>
  public Panel MagSetupTerminalHolder => LayoutRoot;
  public Panel GpsSetupTerminalHolder => LayoutRoot;

  /// <summary>
  /// Gets and sets the model that establishes the UI context
  /// </summary>
  public ISetupPresentationModel Model
  {
    get => (ISetupPresentationModel)DataContext;
    set => DataContext = value;
  }

  #region ISetupView members ================================================

  public SurveySource SurveySource { get; set; }

  public void ShowView()
  {
  }

  public void HideView()
  {
  }

  public void Update()
  {
  }

  public void GPSDataPulse()
  {
  }

  public void OnSurveyLoaded()
  {
  }

  public void GotoAnchor(SetupAnchor anchor)
  {
  }

  public void UpdateNavState(bool canLeaveSurveyTab)
  {
  }

  public void UpdateModelFromView()
  {
  }

  /// <summary>
  /// Survey creation is always refused here, so callers never go on to create a survey through this
  /// view.
  /// </summary>
  public bool CanCreateSurvey() => false;

  public bool CreateSurvey() => false;

  public void OnNewSurveyCreated()
  {
  }

  #endregion
}
