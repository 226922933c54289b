/*
 * View contract the setup model drives: showing and hiding, jumps to a SetupAnchor, GPS pulses,
 * survey-loaded notice, and copying view input into the model.
 */
namespace ELREVEX.Views.Setup;

public interface ISetupView
{
    ISetupPresentationModel Model { get; set; }
    SurveySource SurveySource { get; set; }

    void ShowView();
    void HideView();
    void GPSDataPulse();
    void OnSurveyLoaded();
    void GotoAnchor(SetupAnchor anchor);
    void UpdateNavState(bool canLeaveSurveyTab);
    void UpdateModelFromView();
}
