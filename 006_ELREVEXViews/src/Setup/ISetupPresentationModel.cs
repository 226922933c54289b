/*
 * Contract for the setup presentation model. It extends ISyncSetupPresentationModel and gathers
 * the device links, survey, structure models, layback and event aggregator that the setup pages
 * share. It moves between pages by SetupAnchor through GotoPage and SetCurrentTerminalDevice. It
 * builds a survey either from a given SurveyVO and MagStructure or from its own state.
 */
using System.Windows;
using System.Windows.Forms;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.SerialPortSelect;
using ELREVEX.Views.MagView;
using ELREVEX.Views.SensorSelector;
using Prism.Events;

namespace ELREVEX.Views.Setup;

public interface ISetupPresentationModel : ISyncSetupPresentationModel
{
    ISetupView View { get; set; }

    /// <summary>
    /// SyncMaster, Mag and GPS redeclare base-interface members with the same types, so one public
    /// implementation of each satisfies both interfaces.
    /// </summary>
    ISyncMaster SyncMaster { get; set; }
    IMag Mag { get; set; }
    IGPS GPS { get; set; }
    IFishGPS FishGPS { get; set; }
    ISurvey Survey { get; set; }
    string PublishVersion { get; }
    string AssemblyVersion { get; }
    DeviceConnectionStatus MagConnectionStatus { get; }
    DeviceConnectionStatus GPSConnectionStatus { get; }
    ISurveyController SurveyController { get; set; }
    IMagStatusPresentationModel MagStatusModel { get; set; }
    IViewSelectionModel ViewSelectionModel { get; set; }
    ISerialPortSelectorPresentationModel RepeaterConfigModel { get; set; }
    /// <summary>
    /// CurrentStructureModel can be replaced, while NewStructureModel is read-only.
    /// </summary>
    ISensorSelectorPresentationModel CurrentStructureModel { get; set; }
    ISensorSelectorPresentationModel NewStructureModel { get; }
    IDeviceConnection Repeater { get; set; }
    bool MagHasTwoPorts { get; set; }
    bool HasAuv { get; set; }
    Vehicle Vehicle { get; set; }
    Protocol Protocol { get; set; }
    IEventAggregator EventAggregator { get; }
    SurveyVM NewSurvey { get; set; }
    ILayback Layback { get; set; }
    bool IsMultiPortConnection { get; set; }


    void Show();

    void Hide();
    void UpdateSurvey(SurveyVO editedSurvey);
    IMagPresenter GetMagPanelModel();
    void GotoPage(SetupAnchor page);
    void WindowClosing();

    void CreateSurvey(SurveyVO surveyVO, MagStructure structure);

    void SetCurrentTerminalDevice(SetupAnchor next);

    /// <summary>
    /// This overload returns a bool, unlike the void overload above, and CanCreateSurvey is its
    /// matching query.
    /// </summary>
    bool CreateSurvey();
    bool CanCreateSurvey();
    void UpdateFromMagStructure(MagStructure stru);
}
