/*
 * Mag status view that shows the tuning state and keeps a list of debug messages; a null tuning
 * state is a third state.
 */
namespace ELREVEX.Views
{
    public interface IMagStatusView
    {
        IMagStatusPresentationModel Model { get; set; }
        void ShowTuningState(bool? isAutoTuning);
        void ClearDebugMessages();
        void AddDebugMessage(string msg);
        void RemoveDebugMessage(string start);
    }
}
