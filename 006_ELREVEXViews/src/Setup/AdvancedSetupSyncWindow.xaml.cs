using System.Windows;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Setup;

/// <summary>
/// The ad hoc sync options form
/// </summary>
public partial class AdvancedSetupSyncWindow : Window
{
  #region Construction and destruction ======================================

  public AdvancedSetupSyncWindow()
  {
    InitializeComponent();
  }

  #endregion

  #region Properties ========================================================

  /// <summary>
  /// Used for binding in XAML since there's no TimeSpan.Zero
  /// </summary>
  public TimeSpan TimeSpanZero => TimeSpan.Zero;

  /// <summary>
  /// Gets and sets the model that establishes the UI context
  /// </summary>
  public ISetupPresentationModel Model
  {
    get => (ISetupPresentationModel)DataContext;
    set => DataContext = value;
  }

  #endregion

  /// <summary>
  /// Topside timestamps turn off auto-synchronise and limit the sync device to GPS or the computer,
  /// preferring GPS when its link is connected.
  /// </summary>
  private void TopsideTimestampCheckBox_Checked(object sender, RoutedEventArgs e)
  {
    Model.SyncMaster.AutoSynchronize = false;

    var anchorValidSources = new List<SyncDevices> { SyncDevices.GPS, SyncDevices.Computer };
    if (!anchorValidSources.Contains(Model.SyncMaster.SyncDevice))
      Model.SyncMaster.SyncDevice =
        Model.GPS.Connection.IsConnected
          ? SyncDevices.GPS
          : SyncDevices.Computer
          ;
  }

  /// <summary>
  /// Unchecking only changes the sync device when the magnetometer has internal GPS; otherwise the
  /// current device stays.
  /// </summary>
  private void TopsideTimestampCheckBox_Unchecked(object sender, RoutedEventArgs e)
  {
    if (Model.Mag.Structure.HasInternalGPS)
      Model.SyncMaster.SyncDevice = SyncDevices.IntegratedGPS;
  }
}
